/*
 * The sensor poll rate; ToFeatureBlock writes the member's ordinal, from 0 for 125 Hz to 3 for
 * 1000 Hz.
 */
using System;

namespace Saitek.Devices.Settings {
    [Serializable]
    public class PollRate {
        public enum Hz {
            Hz125,
            Hz250,
            Hz500,
            Hz1000
        }

        public Hz Value { get; set; }
    }
}
