/*
 * Event data identifying a unit: Duet-installed and encoder flags plus MAC address, firmware,
 * firmware date, ID, model and serial strings that start empty rather than null.
 */
using System;

namespace RalveLin
{
    public class DeviceEventArgs : EventArgs
    {
        public bool DuetInstalled { get; internal set; }
        public bool IsEncoder { get; internal set; }
        public string MacAddress { get; internal set; } = "";
        public string Firmware { get; internal set; } = "";
        public string FirmwareDate { get; internal set; } = "";
        public string Id { get; internal set; } = "";
        public string Model { get; internal set; } = "";
        public string Serial { get; internal set; } = "";
    }
}
