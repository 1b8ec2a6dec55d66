/*
 * Event data with the same fields as the Stream state class: four host strings that start empty
 * rather than null, plus connect type, mode and audio enums.
 */
using System;

namespace RalveLin
{
    public class StreamEventArgs : EventArgs
    {
        public string Host { get; internal set; } = "";
        public string HostAudio { get; internal set; } = "";
        public string HostUsb { get; internal set; } = "";
        public string HostVideo { get; internal set; } = "";
        public StreamConnectType ConnectType { get; internal set; }
        public StreamMode Mode { get; internal set; }
        public StreamAudio Audio { get; internal set; }
    }
}
