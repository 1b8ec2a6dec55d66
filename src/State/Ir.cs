/*
 * Holds the IR enable flag and reports whether a new data batch changed it: ProcessNewData parses
 * ENABLED with ParseBool, the setter flags a real change, and the final ChangedSinceUpdate read
 * returns and clears that flag.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Ir
    {
        private bool _enabled;
        private bool _changedSinceUpdate;

        internal Ir() { }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            internal set
            {
                if (_enabled != value)
                {
                    _changedSinceUpdate = true;
                }

                _enabled = value;
            }
        }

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
        /// Without an ENABLED key, Enabled is kept and the call returns false unless Enabled was
        /// changed since the flag was last read.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> irData)
        {
            if(irData.TryGetValue("ENABLED", out string enabledStr))
            {
                Enabled = enabledStr.ParseBool();
            }
            return this.ChangedSinceUpdate;
        }
    }
}
