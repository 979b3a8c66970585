using System;
using System.Collections.Generic;
using Saitek.Devices.Settings;

namespace Saitek.Devices.Sensors.PMW3389 {
    [Serializable]
    public class SensorData {
        public PollRate PollRate { get; set; }

        public AngleSnap AngleSnap { get; set; }

        public LiftHeight LiftHeight { get; set; }

        /// <summary>
        /// The DPI levels, keyed by level so that Values runs in level order.
        /// </summary>
        public SortedDictionary<int, DpiValue> DpiValues { get; set; }

        public Rotax Rotax { get; set; }
    }
}
