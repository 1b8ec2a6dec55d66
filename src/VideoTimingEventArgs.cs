using System;

namespace RalveLin
{
    /// <summary>
    /// Event data for detected video timing: resolution and refresh rate as integers, signal and
    /// HDCP presence flags, and HDCP and signal details as strings that start empty.
    /// </summary>
    public class VideoTimingEventArgs : EventArgs
    {
        public int HorizontalResolution { get; internal set; }
        public int VerticalResolution { get; internal set; }
        public int RefreshRate { get; internal set; }
        public bool VideoSignalPresent { get; internal set; }
        public bool HdcpPresent { get; internal set; }
        public string HdcpType { get; internal set; } = "";
        public string HdcpConvert { get; internal set; } = "";
        public string SignalType { get; internal set; } = "";
    }
}
