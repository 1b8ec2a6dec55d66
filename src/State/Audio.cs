/*
 * Holds the last known audio settings and tracks whether any of them changed. ProcessNewData
 * copies recognised keys from a parsed key/value dictionary into the properties. Each internal
 * setter raises a shared dirty flag only when the new value differs from the stored one. The
 * method ends by returning and clearing that flag, so the caller learns whether this batch altered
 * anything.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Audio
    {
        private bool _dacMute;
        private DacMuxMode _dacMux;
        private bool _mute;
        private uint _volume;
        /// <summary>
        /// Set by any setter whose value actually changes; cleared only by reading
        /// ChangedSinceUpdate.
        /// </summary>
        private bool _changedSinceUpdate;

        internal Audio() { }

        public bool DacMute
        {
            get
            {
                return _dacMute;
            }
            internal set
            {
                if (_dacMute != value)
                {
                    _changedSinceUpdate = true;
                }

                _dacMute = value;
            }
        }

        public DacMuxMode DacMux
        {
            get
            {
                return _dacMux;
            }
            internal set
            {
                if (_dacMux != value)
                {
                    _changedSinceUpdate = true;
                }

                _dacMux = value;
            }
        }

        public bool Mute
        {
            get
            {
                return _mute;
            }
            internal set
            {
                if (_mute != value)
                {
                    _changedSinceUpdate = true;
                }

                _mute = value;
            }
        }

        public uint Volume
        {
            get
            {
                return _volume;
            }
            internal set
            {
                if (_volume != value)
                {
                    _changedSinceUpdate = true;
                }

                _volume = value;
            }
        }

        /// <summary>
        /// Read-and-reset: the getter returns the flag and clears it, so a second read with no new
        /// changes in between returns false.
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
        /// Keys absent from the dictionary leave their property untouched. Example: {"MUTE":"on"}
        /// when Mute was false sets Mute to true, because ParseBool upper-cases and "ON" matches,
        /// and the call returns true; the same input again returns false.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> audioData)
        {
            if(audioData.TryGetValue("DAC_MUTE", out string dacMute))
            {
                DacMute = dacMute.ParseBool();
            }
            
            if(audioData.TryGetValue("DAC_MUX", out string dacMux))
            {
                // DacMuxMode.NotSet is the value ParseEnum returns when the case-insensitively
                // parsed result is not a defined member.
                DacMux = dacMux.ParseEnum(DacMuxMode.NotSet);
            }
            
            if(audioData.TryGetValue("MUTE", out string mute))
            {
                Mute = mute.ParseBool();
            }
            
            if(audioData.TryGetValue("VOLUME", out string volume))
            {
                // ParseUInt yields 0 for text that is not an unsigned integer, such as "-1" or "",
                // so a bad value reads as volume 0 and counts as a change unless the volume was
                // already 0.
                Volume = volume.ParseUInt();
            }
            return this.ChangedSinceUpdate;
        }
    }
}
