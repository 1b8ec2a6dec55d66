/*
 * Holds USB settings (a KVM fast flag, an enable flag and a UsbMode) and reports whether a data
 * batch changed them: ProcessNewData converts each known key, setters raise a shared flag only on
 * real changes, and the closing ChangedSinceUpdate read returns and clears it.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Usb
    {
        private bool _kvmFast;
        private bool _enabled;
        private UsbMode _usbMode;
        private bool _changedSinceUpdate;

        internal Usb() { }

        public bool KvmFast
        {
            get
            {
                return _kvmFast;
            }
            internal set
            {
                if (_kvmFast != value)
                {
                    _changedSinceUpdate = true;
                }

                _kvmFast = value;
            }
        }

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

        public UsbMode UsbMode
        {
            get
            {
                return _usbMode;
            }
            internal set
            {
                if (_usbMode != value)
                {
                    _changedSinceUpdate = true;
                }

                _usbMode = value;
            }
        }

        /// <summary>
        /// Reading resets the flag, so only the first read after a change sees true.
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

        internal bool ProcessNewData(IReadOnlyDictionary<string, string> usbData)
        {
            if(usbData.TryGetValue("KVM_FAST", out string kvmFast))
            {
                KvmFast = kvmFast.ParseBool();
            }
            
            if(usbData.TryGetValue("MODE", out string mode))
            {
                // MODE is matched case-insensitively, with UsbMode.Auto as the fallback when the
                // result is not a defined member.
                this.UsbMode = mode.ParseEnum(UsbMode.Auto);
            }
            
            if(usbData.TryGetValue("ENABLED", out string enabled))
            {
                // ENABLED and KVM_FAST become true only for "1", "ON" or "TRUE" in any case.
                Enabled = enabled.ParseBool();
            }
            return this.ChangedSinceUpdate;
        }
    }
}
