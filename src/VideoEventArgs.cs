using System;

namespace RalveLin
{
    /// <summary>
    /// Event data for video settings: on-screen text starting empty, format, output and
    /// HDCP-forcing enums, and gen-lock, power-save and source-timeout flags.
    /// </summary>
    public class VideoEventArgs : EventArgs
    {
        public string OsdText { get; internal set; } = "";
        public VideoFormat Format { get; internal set; }
        public bool GenLock { get; internal set; }
        public VideoHdcpForceOn HdcpForceOn { get; internal set; }
        public bool PowerSave { get; internal set; }
        public bool SourceTimeout { get; internal set; }
        public VideoOutput Output { get; internal set; }
    }
}
