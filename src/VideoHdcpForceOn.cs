namespace RalveLin
{
    /// <summary>
    /// NotSet, the zero default, is Video's ParseEnum argument for HDCP.
    /// </summary>
    public enum VideoHdcpForceOn
    {
        NotSet,
        Off,
        On
    }
}
