/*
 * Event data describing the current audio input as text (source, format, type, sample frequency
 * and size, valid channels) plus a State flag; every string starts empty rather than null.
 */
using System;

namespace RalveLin
{
    public class AudioInfoEventArgs : EventArgs
    {
        public bool State { get; internal set; }
        public string Source { get; internal set; } = "";
        public string Format { get; internal set; } = "";
        public string Type { get; internal set; } = "";
        public string SampleFreq { get; internal set; } = "";
        public string SampleSize { get; internal set; } = "";
        public string ValidChannels { get; internal set; } = "";
    }
}
