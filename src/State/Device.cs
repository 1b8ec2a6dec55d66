/*
 * Stores identifying details reported by a unit and notes when any of them change. ProcessNewData
 * reads known keys from a parsed dictionary, converting DUET_INSTALLED with ParseBool and copying
 * the other values verbatim. Every setter raises one shared flag only when its value differs, and
 * the method returns and clears that flag. IsEncoder is not stored but derived from Model on each
 * read.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Device
    {
        private bool _duetInstalled;
        /// <summary>
        /// Dirty flag set by any changing setter and cleared by the ChangedSinceUpdate getter.
        /// </summary>
        private bool _changedSinceUpdate;
        private string _macAddress = "";
        private string _firmware = "";
        private string _firmwareDate = "";
        private string _id = "";
        private string _model = "";
        private string _serial = "";

        internal Device() { }

        public bool DuetInstalled
        {
            get
            {
                return _duetInstalled;
            }
            internal set
            {
                if (_duetInstalled != value)
                {
                    _changedSinceUpdate = true;
                }

                _duetInstalled = value;
            }
        }

        public string MacAddress
        {
            get
            {
                return _macAddress;
            }
            internal set
            {
                if (_macAddress != value) 
                {
                    _changedSinceUpdate = true;
                }

                _macAddress = value;
            }
        }

        public string Firmware
        {
            get
            {
                return _firmware;
            }
            internal set
            {
                if (_firmware != value) 
                {
                    _changedSinceUpdate = true;
                }

                _firmware = value;
            }
        }

        public string FirmwareDate
        {
            get
            {
                return _firmwareDate;
            }
            internal set
            {
                if (_firmwareDate != value) 
                {
                    _changedSinceUpdate = true;
                }

                _firmwareDate = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            internal set
            {
                if (_id != value) 
                {
                    _changedSinceUpdate = true;
                }

                _id = value;
            }
        }

        public string Model
        {
            get
            {
                return _model;
            }
            internal set
            {
                if (_model != value) 
                {
                    _changedSinceUpdate = true;
                }

                _model = value;
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
            internal set
            {
                if (_serial != value) 
                {
                    _changedSinceUpdate = true;
                }

                _serial = value;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of Model against nine model names; anything else, including
        /// the initial empty string, gives false. Being computed, it never touches the change flag
        /// itself, but a Model change that flips it is already reported through Model.
        /// </summary>
        public bool IsEncoder
        {
            get
            {
                switch (Model)
                {
                    case "E5100":
                    case "E5200":
                    case "E5-WP":
                    case "DuetE-5":
                    case "E5-WP-H":
                    case "DuetE5-WP":
                    case "DuetE5-H":
                    case "E5-WP-BT":
                    case "DuetE5-WP-BT":
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Reading returns the flag and resets it, so each read reports only changes since the
        /// previous read.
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
        /// Missing keys leave current values in place. Example: {"MODEL":"E5200"} on a fresh
        /// instance sets Model, makes IsEncoder true and returns true; repeating the same input
        /// returns false.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> unitData)
        {
            if(unitData.TryGetValue("DUET_INSTALLED", out string duetInstalled))
            {
                DuetInstalled = duetInstalled.ParseBool();
            }

            if(unitData.TryGetValue("MAC_ADDRESS", out string macAddress))
            {
                // Strings are stored without trimming or validation, so a value with surrounding
                // spaces is kept exactly as sent and compared as such by IsEncoder.
                MacAddress = macAddress;
            }

            if(unitData.TryGetValue("FIRMWARE", out string firmware))
            {
                Firmware = firmware;
            }
            
            if(unitData.TryGetValue("FIRMWARE_DATE", out string firmwareDate))
            {
                FirmwareDate = firmwareDate;
            }
            
            if(unitData.TryGetValue("ID", out string id))
            {
                Id = id;
            }
            
            if(unitData.TryGetValue("MODEL", out string model))
            {
                Model = model;
            }
            
            if(unitData.TryGetValue("SERIAL", out string serial))
            {
                Serial = serial;
            }
            return this.ChangedSinceUpdate;
        }
    }
}
