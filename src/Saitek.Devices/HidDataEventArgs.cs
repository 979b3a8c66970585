using System;

namespace Saitek.Devices {
    public class HidDataEventArgs : EventArgs {
        public HidDataEventArgs(byte[] data) {
            this.Data = data;
        }

        /// <summary>
        /// The input report, its report id first.
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
