/*
 * Keeps the most recent audio-input report as strings plus a boolean State. Unlike the
 * dictionary-fed state classes, ProcessNewData takes raw multi-line text, builds its own
 * name/value dictionary from "Name: value" lines, then assigns the known names to properties. Each
 * setter raises a shared flag only on a real change. The private ChangedSinceUpdate, read at the
 * end, both returns and clears that flag, so the call reports whether this report differed from
 * the previous one.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class AudioInfo
    {
        private bool _state;
        /// <summary>
        /// Dirty flag shared by all seven setters; reset only inside ChangedSinceUpdate.
        /// </summary>
        private bool _changedSinceUpdate;
        private string _source = "";
        private string _format = "";
        private string _type = "";
        private string _sampleFreq = "";
        private string _sampleSize = "";
        private string _validChannels = "";

        internal AudioInfo() { }

        public bool State
        {
            get
            {
                return _state;
            }
            internal set
            {
                if (_state != value)
                {
                    _changedSinceUpdate = true;
                }

                _state = value;
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            internal set
            {
                if (_source != value)
                {
                    _changedSinceUpdate = true;
                }

                _source = value;
            }
        }

        public string Format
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

        public string Type
        {
            get
            {
                return _type;
            }
            internal set
            {
                if (_type != value)
                {
                    _changedSinceUpdate = true;
                }

                _type = value;
            }
        }

        public string SampleFreq
        {
            get
            {
                return _sampleFreq;
            }
            internal set
            {
                if (_sampleFreq != value)
                {
                    _changedSinceUpdate = true;
                }

                _sampleFreq = value;
            }
        }

        public string SampleSize
        {
            get
            {
                return _sampleSize;
            }
            internal set
            {
                if (_sampleSize != value)
                {
                    _changedSinceUpdate = true;
                }

                _sampleSize = value;
            }
        }

        public string ValidChannels
        {
            get
            {
                return _validChannels;
            }
            internal set
            {
                if (_validChannels != value)
                {
                    _changedSinceUpdate = true;
                }

                _validChannels = value;
            }
        }

        /// <summary>
        /// Private here, so only ProcessNewData reads and clears the flag.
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
        /// A null argument makes the first Split call throw NullReferenceException.
        /// </summary>
        internal bool ProcessNewData(string audioInfo)
        {
            // parse raw audioinfo data into strings
            var data = new Dictionary<string, string>();
            // Splitting on "\n" alone leaves any trailing "\r" on a line; the Trim calls on name
            // and value remove it along with surrounding spaces.
            var pairs = audioInfo.Split(new string[] { "\n" }, System.StringSplitOptions.None);

            foreach (var pair in pairs)
            {
                // A count of 2 cuts only at the first colon, so "Format: a:b" gives name "Format"
                // and value "a:b". Lines without a colon yield one part and are skipped, and a
                // repeated name keeps its last value.
                var parts = pair.Split(new char[] { ':' }, 2);

                if (parts.Length == 2)
                {
                    var name = parts[0].Trim();
                    var value = parts[1].Trim();
                    data[name] = value;
                }
            }

            // convert data into typed properties
            if(data.TryGetValue("State", out string state))
            {
                this.State = state.ParseBool();
            }
            
            if(data.TryGetValue("Source", out string source))
            {
                this.Source = source;
            }

            if(data.TryGetValue("Format", out string format))
            {
                this.Format = format;
            }
            
            if(data.TryGetValue("Type", out string type))
            {
                this.Type = type;
            }
            
            // Lookups are ordinal and case-sensitive on the trimmed name, so the line " Sample
            // Freq : 48000" becomes key "Sample Freq" and stores "48000" as text.
            if(data.TryGetValue("Sample Freq", out string sampleFreq))
            {
                this.SampleFreq = sampleFreq;
            }
            
            if(data.TryGetValue("Sample Size", out string sampleSize))
            {
                this.SampleSize = sampleSize;
            }
            
            if(data.TryGetValue("Valid Ch", out string validCh))
            {
                this.ValidChannels = validCh;
            }
            
            // True only if some property took a different value in this call or since the flag was
            // last read.
            return this.ChangedSinceUpdate;
        }
    }
}
