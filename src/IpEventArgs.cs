/*
 * Event data for network settings: address, DNS server, gateway and netmask as strings that start
 * empty, plus the DHCP mode, the VLAN trunk flag and two VLAN tags.
 */
using System;

namespace RalveLin
{
    public class IpEventArgs : EventArgs
    {
        public string Address { get; internal set; } = "";
        public string DnsServer { get; internal set; } = "";
        public string Gateway { get; internal set; } = "";
        public DhcpModes DhcpMode { get; internal set; }
        public string NetMask { get; internal set; } = "";
        public bool VlanTrunkMode { get; internal set; }
        public uint VlanTagDante { get; internal set; }
        public uint VlanTagStream { get; internal set; }
    }
}
