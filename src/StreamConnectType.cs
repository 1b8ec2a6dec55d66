/*
 * Connect choices; True, listed first, is the zero default, not False.
 */
namespace RalveLin
{
    public enum StreamConnectType
    {
        True,
        False,
        Audio,
        Video,
        Usb
    }
}
