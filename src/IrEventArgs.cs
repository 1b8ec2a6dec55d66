/*
 * Event data carrying only the IR enable flag, read-only outside this assembly.
 */
using System;

namespace RalveLin
{
    public class IrEventArgs : EventArgs
    {
        public bool Enabled { get; internal set; }
    }
}
