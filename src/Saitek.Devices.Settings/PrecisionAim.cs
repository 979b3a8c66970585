using System;

namespace Saitek.Devices.Settings {
    /// <summary>
    /// The DPI that the DpiCycling feature switches to while its button is held.
    /// </summary>
    [Serializable]
    public class PrecisionAim {
        public DpiValue Value { get; set; }
    }
}
