/*
 * A DPI pair. The constructor takes X first, while ToFeatureBlock writes Y first.
 */
using System;

namespace Saitek.Devices.Settings {
    [Serializable]
    public class DpiValue {
        public DpiValue(int xAxis, int yAxis) {
            this.XAxis = xAxis;
            this.YAxis = yAxis;
        }

        public int XAxis { get; set; }

        public int YAxis { get; set; }
    }
}
