/*
 * USB role choices; Auto, listed first, is the zero default value.
 */
namespace RalveLin
{
    public enum UsbMode
    {
        Auto,
        Host,
        Device
    }
}
