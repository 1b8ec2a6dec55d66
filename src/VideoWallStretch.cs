namespace RalveLin
{
    /// <summary>
    /// Stretch modes; NotSet, first and zero, is VideoWall's ParseEnum argument.
    /// </summary>
    public enum VideoWallStretch
    {
        NotSet,
        Fit,
        Stretch
    }
}
