using System;

namespace RalveLin
{
    /// <summary>
    /// Event data describing a video-wall tile: its row and column, grid limits, and overall and
    /// visible sizes as ushort values, rotation and stretch enums, and enabled and active flags.
    /// Setters are internal, so only this assembly fills them in.
    /// </summary>
    public class VideoWallEventArgs : EventArgs
    {
        public ushort Column { get; internal set; }
        public ushort MaxColumns { get; internal set; }
        public ushort MaxRows { get; internal set; }
        public ushort OverallHeight { get; internal set; }
        public ushort OverallWidth { get; internal set; }
        public VideoWallRotation Rotate { get; internal set; }
        public ushort Row { get; internal set; }
        public VideoWallStretch Stretch { get; internal set; }
        public ushort VisibleHeight { get; internal set; }
        public ushort VisibleWidth { get; internal set; }
        public bool Enabled { get; internal set; }
        public bool Active { get; internal set; }
    }
}
