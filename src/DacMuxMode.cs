/*
 * Three mux choices; NotSet, being first, is the zero default.
 */
namespace RalveLin
{
    public enum DacMuxMode
    {
        NotSet,
        Hdmi,
        Analog
    }
}
