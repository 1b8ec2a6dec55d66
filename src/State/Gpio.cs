/*
 * Mirrors two GPIO inputs, two outputs and an enable flag as booleans and reports whether a new
 * data batch changed any of them. ProcessNewData parses each known key with ParseBool, and every
 * setter sets one shared flag only on an actual change. The closing read of ChangedSinceUpdate
 * returns that flag and clears it.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    public class Gpio
    {
        private bool _gpioIn1;
        private bool _gpioIn2;
        private bool _gpioOut1;
        private bool _gpioOut2;
        private bool _enabled;
        /// <summary>
        /// Shared by all five setters; cleared only when ChangedSinceUpdate is read.
        /// </summary>
        private bool _changedSinceUpdate;

        internal Gpio() { }

        public bool GpioIn1
        {
            get
            {
                return _gpioIn1;
            }
            internal set
            {
                if (_gpioIn1 != value)
                {
                    _changedSinceUpdate = true;
                }

                _gpioIn1 = value;
            }
        }

        public bool GpioIn2
        {
            get
            {
                return _gpioIn2;
            }
            internal set
            {
                if (_gpioIn2 != value)
                {
                    _changedSinceUpdate = true;
                }

                _gpioIn2 = value;
            }
        }

        public bool GpioOut1
        {
            get
            {
                return _gpioOut1;
            }
            internal set
            {
                if (_gpioOut1 != value)
                {
                    _changedSinceUpdate = true;
                }

                _gpioOut1 = value;
            }
        }

        public bool GpioOut2
        {
            get
            {
                return _gpioOut2;
            }
            internal set
            {
                if (_gpioOut2 != value)
                {
                    _changedSinceUpdate = true;
                }

                _gpioOut2 = value;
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

        /// <summary>
        /// Read-and-reset, so reading it anywhere else would consume a change before ProcessNewData
        /// could report it.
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
        /// Only "1", "ON" and "TRUE" in any case give true; anything else, such as "0", "off" or
        /// "yes", gives false. Example: {"GPIO_IN1":"1"} when GpioIn1 was false returns true, and
        /// keys that are absent keep their value.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> gpioData)
        {
            if(gpioData.TryGetValue("ENABLED", out string enabled))
            {
                Enabled = enabled.ParseBool();
            }
            if(gpioData.TryGetValue("GPIO_IN1", out string gpioIn1))
            {
                GpioIn1 = gpioIn1.ParseBool();
            }
            if(gpioData.TryGetValue("GPIO_IN2", out string gpioIn2))
            {
                GpioIn2 = gpioIn2.ParseBool();
            }
            if(gpioData.TryGetValue("GPIO_OUT1", out string gpioOut1))
            {
                GpioOut1 = gpioOut1.ParseBool();
            }
            if(gpioData.TryGetValue("GPIO_OUT2", out string gpioOut2))
            {
                GpioOut2 = gpioOut2.ParseBool();
            }
            return this.ChangedSinceUpdate;
        }
    }
}
