using System;

namespace RalveLin
{
    /// <summary>
    /// Event data carrying the USB KVM fast flag, USB mode and enable state.
    /// </summary>
    public class UsbEventArgs : EventArgs
    {
        public bool KvmFast { get; internal set; }
        public UsbMode UsbMode { get; internal set; }
        public bool Enabled { get; internal set; }
    }
}
