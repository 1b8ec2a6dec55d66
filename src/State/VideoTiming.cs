/*
 * Keeps the timing of the signal a unit receives, built from a text table of "name: value" lines.
 * ProcessNewData splits that text into a dictionary, marks the signal present, and assigns each
 * known entry through setters that raise one shared change flag. SetNoTimingInfo instead zeroes
 * the resolution and rate, blanks the signal type and marks the signal absent. Both methods end by
 * reading ChangedSinceUpdate, which returns the flag and clears it, so each call reports whether
 * the state moved since the last one.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    /// <summary>
    /// Parsed from the multi-line "name: value" timing table, with change tracking.
    /// </summary>
    public class VideoTiming
    {
        private int _horizontalResolution;
        private int _verticalResolution;
        private int _refreshRate;
        private bool _videoSignalPresent;
        private bool _hdcpPresent;
        private string _hdcpType = "";
        private string _hdcpConvert = "";
        private string _signalType = "";
        /// <summary>
        /// Shared by all eight setters; only the ChangedSinceUpdate getter clears it.
        /// </summary>
        private bool _changedSinceUpdate;

        internal VideoTiming() { }

        public int HorizontalResolution
        {
            get
            {
                return _horizontalResolution;
            }
            internal set
            {
                if (_horizontalResolution != value)
                {
                    _changedSinceUpdate = true;
                }

                _horizontalResolution = value;
            }
        }

        public int VerticalResolution
        {
            get
            {
                return _verticalResolution;
            }
            internal set
            {
                if (_verticalResolution != value)
                {
                    _changedSinceUpdate = true;
                }

                _verticalResolution = value;
            }
        }

        public int RefreshRate
        {
            get
            {
                return _refreshRate;
            }
            internal set
            {
                if (_refreshRate != value)
                {
                    _changedSinceUpdate = true;
                }

                _refreshRate = value;
            }
        }

        public bool VideoSignalPresent
        {
            get
            {
                return _videoSignalPresent;
            }
            internal set
            {
                if (_videoSignalPresent != value)
                {
                    _changedSinceUpdate = true;
                }

                _videoSignalPresent = value;
            }
        }

        public bool HdcpPresent
        {
            get
            {
                return _hdcpPresent;
            }
            internal set
            {
                if (_hdcpPresent != value)
                {
                    _changedSinceUpdate = true;
                }

                _hdcpPresent = value;
            }
        }

        public string HdcpType
        {
            get
            {
                return _hdcpType;
            }
            internal set
            {
                if (_hdcpType != value)
                {
                    _changedSinceUpdate = true;
                }

                _hdcpType = value;
            }
        }

        public string HdcpConvert
        {
            get
            {
                return _hdcpConvert;
            }
            internal set
            {
                if (_hdcpConvert != value)
                {
                    _changedSinceUpdate = true;
                }

                _hdcpConvert = value;
            }
        }

        public string SignalType
        {
            get
            {
                return _signalType;
            }
            internal set
            {
                if (_signalType != value)
                {
                    _changedSinceUpdate = true;
                }

                _signalType = value;
            }
        }

        /// <summary>
        /// Read-and-reset getter: the value is returned once, and the flag is false afterwards.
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
        /// Clears the values that describe a signal, as when the unit reports no timing.
        /// </summary>
        internal bool SetNoTimingInfo()
        {
            // The HDCP values are not touched here, so HdcpPresent, HdcpType and HdcpConvert keep
            // the last signal's values after a no-timing report.
            RefreshRate = 0;
            HorizontalResolution = 0;
            VerticalResolution = 0;
            SignalType = "";
            VideoSignalPresent = false;
            // Gives false when the state was already cleared, for example on a second no-timing
            // report in a row.
            return this.ChangedSinceUpdate;
        }

        /// <summary>
        /// Takes the raw multi-line "name: value" timing table, read the same way as AudioInfo.
        /// </summary>
        internal bool ProcessNewData(string timing)
        {
            var data = new Dictionary<string, string>();
            // Splits on newline only. A trailing carriage return is removed later by Trim, and the
            // empty piece after a final newline has no colon, so it is dropped.
            var pairs = timing.Split(new string[] { "\n" }, System.StringSplitOptions.None);

            foreach (var pair in pairs)
            {
                // A split count of 2 keeps any later colons inside the value; "HDCP Type: 1.4"
                // gives the key "HDCP Type" and the value "1.4". Lines without a colon are
                // skipped, and a repeated key keeps its last value.
                var parts = pair.Split(new char[] { ':' }, 2);

                if (parts.Length == 2)
                {
                    data[parts[0].Trim()] = parts[1].Trim();
                }
            }

            // A table means the unit sees a signal.
            VideoSignalPresent = true;

            if(data.TryGetValue("Horizontal Resolution", out string horizontalResolution))
            {
                // The ParseUInt result is cast to int, so "Horizontal Resolution: 1920" sets 1920.
                // Keys missing from the table keep the previous signal's values.
                this.HorizontalResolution = (int)horizontalResolution.ParseUInt();
            }
            
            if(data.TryGetValue("Vertical Resolution", out string verticalResolution))
            {
                this.VerticalResolution = (int)verticalResolution.ParseUInt();
            }
            
            if(data.TryGetValue("Refresh Rate", out string refreshRate))
            {
                this.RefreshRate = (int)refreshRate.ParseUInt();
            }
            
            if(data.TryGetValue("Signal Type", out string signalType))
            {
                // Kept as text, unlike the numeric and boolean entries.
                this.SignalType = signalType;
            }
            
            if(data.TryGetValue("HDCP Present", out string hdcpPresent))
            {
                this.HdcpPresent = hdcpPresent.ParseBool();
            }
            
            if(data.TryGetValue("HDCP Type", out string hdcpType))
            {
                this.HdcpType = hdcpType;
            }
            
            if(data.TryGetValue("HDCP Convert", out string hdcpConvert))
            {
                this.HdcpConvert = hdcpConvert;
            }
            // With a table of 1920, 1080 and 60 after SetNoTimingInfo, this returns true; the same
            // table sent again returns false.
            return this.ChangedSinceUpdate;
        }
    }
}
