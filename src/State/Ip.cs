/*
 * Tracks a unit's network settings: DHCP mode, DHCP-reported and static address sets, and VLAN
 * values. ProcessNewData reads known keys from a parsed dictionary, normalising every address
 * through ParseIpAddress, and each setter raises one shared change flag only when its value
 * differs. The four public address getters choose which set to expose at read time: the
 * DHCP-reported values when DhcpMode is Dhcp, otherwise the static ones. The method ends by
 * returning and clearing the change flag.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Ip
    {
        private DhcpModes _dhcpMode;
        private bool _vlanTrunkMode;
        private uint _vlanTagDante;
        private uint _vlanTagStream;
        /// <summary>
        /// Written by the public setters; exposed by the matching getters only while DhcpMode is
        /// Dhcp.
        /// </summary>
        private string _address = "";
        private string _dnsServer = "";
        private string _gateway = "";
        private string _netMask = "";
        /// <summary>
        /// Written only through the private Static* setters from ProcessNewData, and returned by
        /// the public getters whenever DhcpMode is anything other than Dhcp.
        /// </summary>
        private string _staticAddress = "";
        private string _staticDnsServer = "";
        private string _staticGateway = "";
        private string _staticNetMask = "";
        /// <summary>
        /// Raised by changes to any field, including the set the getters are not currently
        /// exposing, so a call can report a change even when no public getter value differs.
        /// </summary>
        private bool _changedSinceUpdate;

        internal Ip() { }

        /// <summary>
        /// Getter and setter can use different fields: when DhcpMode is not Dhcp, assigning Address
        /// updates the DHCP-reported field while Address keeps returning the static value.
        /// </summary>
        public string Address
        {
            get
            {
                if (DhcpMode != DhcpModes.Dhcp)
                {
                    return _staticAddress;
                }

                return _address;
            }
            internal set
            {
                // Compared with Equals on the stored field, which starts as an empty string;
                // ProcessNewData always stores the non-null text from ParseIpAddress.
                if (!_address.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _address = value;
            }
        }

        public string DnsServer
        {
            get
            {
                if (DhcpMode != DhcpModes.Dhcp)
                {
                    return _staticDnsServer;
                }

                return _dnsServer;
            }
            internal set
            {
                if (!_dnsServer.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _dnsServer = value;
            }
        }

        public string Gateway
        {
            get
            {
                if (DhcpMode != DhcpModes.Dhcp)
                {
                    return _staticGateway;
                }

                return _gateway;
            }
            internal set
            {
                if (!_gateway.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _gateway = value;
            }
        }

        public DhcpModes DhcpMode
        {
            get
            {
                return _dhcpMode;
            }
            internal set
            {
                if (_dhcpMode != value)
                {
                    _changedSinceUpdate = true;
                }

                _dhcpMode = value;
            }
        }

        public string NetMask
        {
            get
            {
                if (DhcpMode != DhcpModes.Dhcp)
                {
                    return _staticNetMask;
                }

                return _netMask;
            }
            internal set
            {
                if (!_netMask.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _netMask = value;
            }
        }

        /// <summary>
        /// Private setter, so static values can only arrive through a ProcessNewData batch.
        /// </summary>
        private string StaticAddress
        {
            get
            {
                return _staticAddress;
            }
            set
            {
                if (!_staticAddress.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _staticAddress = value;
            }
        }

        private string StaticDnsServer
        {
            get
            {
                return _staticDnsServer;
            }
            set
            {
                if (!_staticDnsServer.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _staticDnsServer = value;
            }

        }

        private string StaticGateway
        {
            get
            {
                return _staticGateway;
            }
            set
            {
                if (!_staticGateway.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _staticGateway = value;
            }

        }

        private string StaticNetMask
        {
            get
            {
                return _staticNetMask;
            }
            set
            {
                if (!_staticNetMask.Equals(value)) 
                {
                    _changedSinceUpdate = true;
                }

                _staticNetMask = value;
            }

        }

        public bool VlanTrunkMode
        {
            get
            {
                return _vlanTrunkMode;
            }
            internal set
            {
                if (_vlanTrunkMode != value)
                {
                    _changedSinceUpdate = true;
                }

                _vlanTrunkMode = value;
            }
        }

        public uint VlanTagDante
        {
            get
            {
                return _vlanTagDante;
            }
            internal set
            {
                if (_vlanTagDante != value)
                {
                    _changedSinceUpdate = true;
                }

                _vlanTagDante = value;
            }
        }

        public uint VlanTagStream
        {
            get
            {
                return _vlanTagStream;
            }
            internal set
            {
                if (_vlanTagStream != value)
                {
                    _changedSinceUpdate = true;
                }

                _vlanTagStream = value;
            }
        }

        /// <summary>
        /// Returns the flag and resets it; ProcessNewData relies on this to report only this
        /// batch's changes.
        /// </summary>
        internal bool ChangedSinceUpdate
        {
            get
            {
                var changed = _changedSinceUpdate;
                _changedSinceUpdate = false;
                return changed;
            }
        }

        /// <summary>
        /// Key order does not matter for reads, because the getters consult DhcpMode when called
        /// rather than when values arrive. Missing keys leave current values in place.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> ipData)
        {
            if(ipData.TryGetValue("ADDRESS", out string address))
            {
                Address = address.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("DNS_SERVER", out string dnsServer))
            {
                DnsServer = dnsServer.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("GATEWAY", out string gateway))
            {
                Gateway = gateway.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("NETMASK", out string netMask))
            {
                NetMask = netMask.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("STATIC_ADDRESS", out string staticAddress))
            {
                StaticAddress = staticAddress.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("STATIC_DNS_SERVER", out string staticDnsServer))
            {
                StaticDnsServer = staticDnsServer.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("STATIC_GATEWAY", out string staticGateway))
            {
                StaticGateway = staticGateway.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("STATIC_NETMASK", out string staticNetMask))
            {
                StaticNetMask = staticNetMask.ParseIpAddress();
            }
            
            if(ipData.TryGetValue("MODE", out string mode))
            {
                // MODE names are matched case-insensitively; Dhcp is the value ParseEnum returns
                // when the parsed result is not a defined DhcpModes member.
                DhcpMode = mode.ParseEnum(DhcpModes.Dhcp);
            }
            
            if(ipData.TryGetValue("VLAN_TAG_DANTE", out string vlanTagDante))
            {
                // ParseUInt gives 0 for non-numeric or negative text, so "none" becomes tag 0.
                VlanTagDante = vlanTagDante.ParseUInt();
            }
            
            if(ipData.TryGetValue("VLAN_TAG_STREAM", out string vlanTagStream))
            {
                VlanTagStream = vlanTagStream.ParseUInt();
            }
            
            if(ipData.TryGetValue("VLAN_TRUNK_MODE", out string vlanTrunkMode))
            {
                VlanTrunkMode = vlanTrunkMode.ParseBool();
            }
            return this.ChangedSinceUpdate;
        }


    }

}
