/*
 * Event data with DAC mute and mux settings, the mute flag and the volume level; only this
 * assembly can assign them.
 */
using System;

namespace RalveLin
{
    public class AudioEventArgs : EventArgs
    {
        public bool DacMute { get; internal set; }
        public DacMuxMode DacMux { get; internal set; }
        public bool Mute { get; internal set; }
        public uint Volume { get; internal set; }
    }
}
