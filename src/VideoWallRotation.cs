namespace RalveLin
{
    /// <summary>
    /// Each member's value equals its degrees, so Rotate90 casts to 90.
    /// </summary>
    public enum VideoWallRotation
    {
        Rotate0 = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270
    }
}
