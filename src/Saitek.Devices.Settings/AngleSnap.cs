/*
 * Angle snap on or off; ToFeatureBlock stores it as the byte 1 or 0.
 */
using System;

namespace Saitek.Devices.Settings {
    [Serializable]
    public class AngleSnap {
        public bool Value { get; set; }
    }
}
