using System;

namespace Saitek.Devices.Settings {
    [Serializable]
    public class Rotax {
        /// <summary>
        /// The sensor's rotation in signed degrees.
        /// </summary>
        public int Angle { get; set; }
    }
}
