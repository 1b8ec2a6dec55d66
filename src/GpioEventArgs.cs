/*
 * Event data with the states of two GPIO inputs, two GPIO outputs and the GPIO enable flag.
 */
using System;

namespace RalveLin
{
    public class GpioEventArgs : EventArgs
    {
        public bool GpioIn1 { get; internal set; }
        public bool GpioIn2 { get; internal set; }
        public bool GpioOut1 { get; internal set; }
        public bool GpioOut2 { get; internal set; }
        public bool Enabled { get; internal set; }
    }
}
