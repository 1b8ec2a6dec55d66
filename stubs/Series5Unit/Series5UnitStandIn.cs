// Stand-in for a Series 5 AV-over-IP unit (a device, which is not rebuilt). It keeps the unit's
// settings in one table and answers each message from it, in the reply format the driver reads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorrorel_Core.Interfaces.Communications;

namespace Series5Unit
{
    public class Series5UnitStandIn : IDorrorelCommunication
    {
        /// <summary>
        /// The unit's settings keyed GROUP.KEY, pre-filled with a decoder's plain values.
        /// </summary>
        public ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>(
            new Dictionary<string, string>
            {
                ["UNIT.ID"] = "DECODER-1", ["UNIT.MODEL"] = "D5100", ["UNIT.SERIAL"] = "D51000001",
                ["UNIT.FIRMWARE"] = "5.1.0", ["UNIT.FIRMWARE_DATE"] = "2026-01-15",
                ["UNIT.MAC_ADDRESS"] = "00:11:22:33:44:55", ["UNIT.DUET_INSTALLED"] = "FALSE",
                ["UNIT.GPIO_IN1"] = "TRUE", ["UNIT.GPIO_IN2"] = "FALSE", ["UNIT.GPIO_OUT1"] = "FALSE",
                ["UNIT.GPIO_OUT2"] = "FALSE", ["UNIT.IR_SEND"] = "", ["GPIO.ENABLED"] = "FALSE", ["IR.ENABLED"] = "TRUE",
                ["IP.MODE"] = "DHCP", ["IP.ADDRESS"] = "127.0.0.21", ["IP.NETMASK"] = "255.0.0.0",
                ["IP.GATEWAY"] = "127.0.0.1", ["IP.DNS_SERVER"] = "127.0.0.1", ["IP.STATIC_ADDRESS"] = "127.0.0.31",
                ["IP.STATIC_NETMASK"] = "255.0.0.0", ["IP.STATIC_GATEWAY"] = "127.0.0.1",
                ["IP.STATIC_DNS_SERVER"] = "127.0.0.1", ["IP.VLAN_TAG_DANTE"] = "0", ["IP.VLAN_TAG_STREAM"] = "0",
                ["IP.VLAN_TRUNK_MODE"] = "FALSE",
                ["STREAM.HOST"] = "127.0.0.11", ["STREAM.HOST_AUDIO"] = "127.0.0.11", ["STREAM.HOST_VIDEO"] = "127.0.0.11",
                ["STREAM.HOST_USB"] = "127.0.0.11", ["STREAM.CONNECT"] = "TRUE", ["STREAM.MODE"] = "MULTICAST",
                ["STREAM.AUDIO"] = "HDMI",
                ["VIDEO.OUTPUT"] = "NORMAL", ["VIDEO.FORMAT"] = "AUTO", ["VIDEO.GENLOCK"] = "FALSE",
                ["VIDEO.HDCP_FORCE_ON"] = "OFF", ["VIDEO.POWER_SAVE"] = "FALSE", ["VIDEO.SOURCE_TIMEOUT"] = "FALSE",
                ["VIDEO.OSD_TEXT"] = "", ["VIDEO.SEND_CEC_GENERIC"] = "",
                ["VIDEO.TIMING"] = "Horizontal Resolution: 1920\nVertical Resolution: 1080\nRefresh Rate: 60\n" +
                                   "Signal Type: HDMI\nHDCP Present: ON\nHDCP Type: 1.4\nHDCP Convert: OFF\n",
                ["VW.ENABLED"] = "FALSE", ["VW.ACTIVE"] = "FALSE", ["VW.MAX_ROWS"] = "1", ["VW.MAX_COLUMNS"] = "1",
                ["VW.ROW"] = "1", ["VW.COLUMN"] = "1", ["VW.ROTATE"] = "0", ["VW.STRETCH"] = "FIT",
                ["VW.OVERALL_WIDTH"] = "0", ["VW.OVERALL_HEIGHT"] = "0", ["VW.VISIBLE_WIDTH"] = "0",
                ["VW.VISIBLE_HEIGHT"] = "0",
                ["AUDIO.MUTE"] = "FALSE", ["AUDIO.DAC_MUTE"] = "FALSE", ["AUDIO.HDMI_MUTE"] = "FALSE",
                ["AUDIO.DAC_MUX"] = "HDMI", ["AUDIO.VOLUME"] = "80",
                ["AUDIO.INFO"] = "State: ON\nSource: HDMI\nFormat: PCM\nType: LPCM\nSample Freq: 48 kHz\n" +
                                 "Sample Size: 24\nValid Ch: 2\n",
                ["USB.ENABLED"] = "TRUE", ["USB.MODE"] = "AUTO", ["USB.KVM_FAST"] = "FALSE"
            });

        public bool IsConnected { get; private set; }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public void Connect()
        {
            IsConnected = true;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(true));
        }

        public void Disconnect()
        {
            IsConnected = false;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(false));
        }

        public Task SendAsync(string message)
        {
            if (!IsConnected) throw new InvalidOperationException("The unit is not connected");
            DataReceived?.Invoke(this, new DataReceivedEventArgs(Answer(message)));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queries echo the request, then the settings asked for; any other message stores its pairs.
        /// </summary>
        private string Answer(string message)
        {
            var fields = message.TrimEnd('\n').Split('&');
            var pairs = fields.Where(f => f.Contains(".")).Select(f => f.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).Select(p => new[] { p[0].ToUpper(), p[1] }).ToList();
            bool Asks(string query) => pairs.Any(p => p[0] == query && p[1].ToUpper() == "TRUE");

            List<string> keys;
            var status = "SUCCESS_QUERY";
            if (Asks("QUERY.ALL")) keys = Settings.Keys.ToList();
            else if (Asks("QUERY.VIDEO_TIMING")) keys = new List<string> { "VIDEO.TIMING" };
            else if (Asks("QUERY.AUDIO_INFO")) keys = new List<string> { "AUDIO.INFO" };
            else if (pairs.Any(p => p[0] == "QUERY.KEY"))
            {
                keys = pairs.Where(p => p[0] == "QUERY.KEY").Select(p => p[1].ToUpper()).ToList();
                status = "SUCCESS_QUERY_KEY";
            }
            else
            {
                keys = pairs.Select(p => p[0]).Where(k => k != "UNIT.ID").ToList();
                status = "SUCCESS";
            }

            if (!fields.Contains("CMD=END") || keys.Any(k => !Settings.ContainsKey(k))) return "API.STATUS=BAD_COMMAND\n";

            var reply = pairs.Select(p => p[0] + "=" + p[1]).ToList();
            if (status == "SUCCESS")
            {
                foreach (var pair in pairs.Where(p => p[0] != "UNIT.ID")) Settings[pair[0]] = pair[1];
            }
            else
            {
                reply.AddRange(keys.Select(k => k + "=" + Settings[k]));
            }

            return "CMD=START&" + string.Join("&", reply) + "&API.STATUS=" + status + "\n";
        }
    }
}
