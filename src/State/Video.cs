/*
 * Keeps a unit's video output settings and folds each parsed reply into them. ProcessNewData looks
 * up known keys in a key-to-value table, converts each value with the ParseEnum or ParseBool
 * helpers, and assigns it through an internal setter. Each setter raises one shared change flag
 * when the new value differs from the stored one. The method ends by reading ChangedSinceUpdate,
 * which returns that flag and clears it, so its result says whether anything changed since the
 * previous call.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    /// <summary>
    /// Holds the video output settings, with change tracking.
    /// </summary>
    public class Video
    {
        private string _osdText = "";
        private VideoFormat _format;
        private bool _genLock;
        private VideoHdcpForceOn _hdcpForceOn;
        private bool _powerSave;
        private bool _sourceTimeout;
        private VideoOutput _output;
        /// <summary>
        /// Set by any setter on a real change and cleared only by reading ChangedSinceUpdate, so it
        /// covers every assignment made between two reads.
        /// </summary>
        private bool _changedSinceUpdate;

        /// <summary>
        /// Only code inside the assembly can create an instance; until a reply arrives the OSD text
        /// is empty, Output is Normal, Format and HdcpForceOn are NotSet, and the flags are false.
        /// </summary>
        internal Video() { }

        public string OsdText
        {
            get
            {
                return _osdText;
            }
            internal set
            {
                // This only sets the flag and never clears it, so assigning an equal value leaves
                // an earlier change from the same round still recorded.
                if (_osdText != value)
                {
                    _changedSinceUpdate = true;
                }

                _osdText = value;
            }
        }

        public VideoFormat Format
        {
            get
            {
                return _format;
            }
            internal set
            {
                if (_format != value)
                {
                    _changedSinceUpdate = true;
                }

                _format = value;
            }
        }

        public bool GenLock
        {
            get
            {
                return _genLock;
            }
            internal set
            {
                if (_genLock != value)
                {
                    _changedSinceUpdate = true;
                }

                _genLock = value;
            }
        }

        public VideoHdcpForceOn HdcpForceOn
        {
            get
            {
                return _hdcpForceOn;
            }
            internal set
            {
                if (_hdcpForceOn != value)
                {
                    _changedSinceUpdate = true;
                }

                _hdcpForceOn = value;
            }
        }

        public bool PowerSave
        {
            get
            {
                return _powerSave;
            }
            internal set
            {
                if (_powerSave != value)
                {
                    _changedSinceUpdate = true;
                }

                _powerSave = value;
            }
        }

        public bool SourceTimeout
        {
            get
            {
                return _sourceTimeout;
            }
            internal set
            {
                if (_sourceTimeout != value)
                {
                    _changedSinceUpdate = true;
                }

                _sourceTimeout = value;
            }
        }

        public VideoOutput Output
        {
            get
            {
                return _output;
            }
            internal set
            {
                if (_output != value)
                {
                    _changedSinceUpdate = true;
                }

                _output = value;
            }
        }

        /// <summary>
        /// Reading this has a side effect: it returns the flag and resets it, so a second read
        /// straight after gives false, and any extra read consumes the change.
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
        /// Keys missing from the reply leave their property untouched.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> videoData)
        {
            if(videoData.TryGetValue("OUTPUT", out string output))
            {
                Output = output.ParseEnum(VideoOutput.Normal);
            }
            
            if(videoData.TryGetValue("FORMAT", out string format))
            {
                Format = format.ParseEnum(VideoFormat.NotSet);
            }
            
            if(videoData.TryGetValue("GENLOCK", out string genLock))
            {
                GenLock = genLock.ParseBool();
            }
            
            if(videoData.TryGetValue("HDCP_FORCE_ON", out string hdcpForceOn))
            {
                HdcpForceOn = hdcpForceOn.ParseEnum(VideoHdcpForceOn.NotSet);
            }
            
            if(videoData.TryGetValue("POWER_SAVE", out string powerSave))
            {
                PowerSave = powerSave.ParseBool();
            }
            
            if(videoData.TryGetValue("SOURCE_TIMEOUT", out string sourceTimeout))
            {
                SourceTimeout = sourceTimeout.ParseBool();
            }
            
            if(videoData.TryGetValue("OSD_TEXT", out string osdText))
            {
                // The OSD text is stored as received, with no parsing or trimming here.
                OsdText = osdText;
            }
            // If Format parses to a different value than before, this returns true; a second call
            // with the same table returns false, because every setter then sees equal values.
            return this.ChangedSinceUpdate;
        }
    }
}
