/*
 * Video formats; NotSet is Video.ProcessNewData's default argument to ParseEnum.
 */
namespace RalveLin
{
    public enum VideoFormat
    {
        NotSet,
        Auto,
        Passthrough
    }
}
