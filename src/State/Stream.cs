/*
 * Keeps the current stream settings: four host strings and three enum values for connection type,
 * mode and audio. ProcessNewData copies host values verbatim and maps the enum keys through
 * ParseEnum. Each setter raises one shared flag only when its value changes. The private
 * ChangedSinceUpdate, read at the end, returns and clears that flag, so the call reports whether
 * this batch changed anything.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Stream
    {
        private StreamConnectType _connectType;
        private StreamMode _mode;
        private StreamAudio _audio;
        /// <summary>
        /// Dirty flag shared by all seven setters.
        /// </summary>
        private bool _changedSinceUpdate;
        private string _host = "";
        private string _hostAudio = "";
        private string _hostUsb = "";
        private string _hostVideo = "";

        internal Stream() { }

        public string Host
        {
            get
            {
                return _host;
            }
            internal set
            {
                if (_host != value)
                {
                    _changedSinceUpdate = true;
                }

                _host = value;
            }
        }

        public string HostAudio
        {
            get
            {
                return _hostAudio;
            }
            internal set
            {
                if (_hostAudio != value)
                {
                    _changedSinceUpdate = true;
                }

                _hostAudio = value;
            }
        }

        public string HostUsb
        {
            get
            {
                return _hostUsb;
            }
            internal set
            {
                if (_hostUsb != value)
                {
                    _changedSinceUpdate = true;
                }

                _hostUsb = value;
            }
        }

        public string HostVideo
        {
            get
            {
                return _hostVideo;
            }
            internal set
            {
                if (_hostVideo != value)
                {
                    _changedSinceUpdate = true;
                }

                _hostVideo = value;
            }
        }

        public StreamConnectType ConnectType
        {
            get
            {
                return _connectType;
            }
            internal set
            {
                if (_connectType != value)
                {
                    _changedSinceUpdate = true;
                }

                _connectType = value;
            }
        }

        public StreamMode Mode
        {
            get
            {
                return _mode;
            }
            internal set
            {
                if (_mode != value)
                {
                    _changedSinceUpdate = true;
                }

                _mode = value;
            }
        }

        public StreamAudio Audio
        {
            get
            {
                return _audio;
            }
            internal set
            {
                if (_audio != value)
                {
                    _changedSinceUpdate = true;
                }

                _audio = value;
            }
        }

        /// <summary>
        /// Private, so the only reader is ProcessNewData; reading it resets the flag.
        /// </summary>
        private bool ChangedSinceUpdate
        {
            get
            {
                var changed = _changedSinceUpdate;
                _changedSinceUpdate = false;
                return changed;
            }
        }

        /// <summary>
        /// Keys are matched exactly as sent, and a missing key leaves its property as it was.
        /// Example: {"HOST":"a"} twice on a fresh instance returns true, then false.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> streamData)
        {
            if(streamData.TryGetValue("HOST", out string host))
            {
                // Host strings are stored as received, with no trimming or address parsing, unlike
                // the address values in Ip.
                Host = host;
            }
            
            if(streamData.TryGetValue("HOST_AUDIO", out string hostAudio))
            {
                HostAudio = hostAudio;
            }
            
            if(streamData.TryGetValue("HOST_USB", out string hostUsb))
            {
                HostUsb = hostUsb;
            }
            
            if(streamData.TryGetValue("HOST_VIDEO", out string hostVideo))
            {
                HostVideo = hostVideo;
            }
            
            if(streamData.TryGetValue("CONNECT", out string connect))
            {
                // The fallback here is StreamConnectType.True; it is returned when the
                // case-insensitively parsed value is not a defined member.
                ConnectType = connect.ParseEnum(StreamConnectType.True);
            }
            
            if(streamData.TryGetValue("MODE", out string mode))
            {
                Mode = mode.ParseEnum(StreamMode.NotSet);
            }
            
            if(streamData.TryGetValue("AUDIO", out string audio))
            {
                // StreamAudio.NotSet is the fallback for values that do not resolve to a defined
                // member.
                this.Audio = audio.ParseEnum(StreamAudio.NotSet);
            }
            return this.ChangedSinceUpdate;
        }
    }
}
