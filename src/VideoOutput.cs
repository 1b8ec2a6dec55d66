namespace RalveLin
{
    /// <summary>
    /// Output states; Normal is the zero default and Video's ParseEnum argument.
    /// </summary>
    public enum VideoOutput
    {
        Normal,
        Off,
        Standby,
        Logo
    }
}
