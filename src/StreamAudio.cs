/*
 * Stream audio sources; NotSet, listed first, is the zero default.
 */
namespace RalveLin
{
    public enum StreamAudio
    {
        NotSet,
        Hdmi,
        Analog,
        Dante,
        Stream
    }
}
