/*
 * Carries the device that HidLayer.DeviceAdded reports to the RatProInterface handler.
 */
using System;

namespace Saitek.Devices {
    public class DeviceChangeEventArgs : EventArgs {
        public DeviceChangeEventArgs(Device device) {
            this.Device = device;
        }

        public Device Device { get; private set; }
    }
}
