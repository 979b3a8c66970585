// Stand-in for the operating system's HID layer, which these machines do not have. Devices are
// plugged in and out by link name; feature reports go to the device at a link, and the device's
// input reports go to the listeners of its link.
using System;
using System.Collections.Generic;
using System.IO;
using Saitek.Devices;

namespace Stubs {
    public static class HidLayer {
        /// <summary>
        /// What the HID layer needs of a device.
        /// </summary>
        public interface IHidDevice {
            Device Device { get; }

            /// <summary>
            /// Returns 0 when the device took the report, else non-zero.
            /// </summary>
            int SetFeature(byte[] report);

            byte[] GetFeature(byte reportId);
        }

        private static readonly Dictionary<string, IHidDevice> s_devices = new Dictionary<string, IHidDevice>();

        private static readonly Dictionary<string, EventHandler<HidDataEventArgs>> s_inputListeners = new Dictionary<string, EventHandler<HidDataEventArgs>>();

        public static event EventHandler<DeviceChangeEventArgs> DeviceAdded;

        public static void Plug(IHidDevice device) {
            s_devices[device.Device.LinkName] = device;
            if (DeviceAdded != null) {
                DeviceAdded(null, new DeviceChangeEventArgs(device.Device));
            }
        }

        public static void Unplug(string linkName) {
            s_devices.Remove(linkName);
        }

        public static int SetFeature(string linkName, byte[] report) {
            return Open(linkName).SetFeature(report);
        }

        public static byte[] GetFeature(string linkName, byte reportId) {
            return Open(linkName).GetFeature(reportId);
        }

        public static void AddInputListener(string linkName, EventHandler<HidDataEventArgs> listener) {
            EventHandler<HidDataEventArgs> listeners;
            s_inputListeners.TryGetValue(linkName, out listeners);
            s_inputListeners[linkName] = listeners + listener;
        }

        public static void RemoveInputListener(string linkName, EventHandler<HidDataEventArgs> listener) {
            EventHandler<HidDataEventArgs> listeners;
            if (s_inputListeners.TryGetValue(linkName, out listeners)) {
                s_inputListeners[linkName] = listeners - listener;
            }
        }

        /// <summary>
        /// Hands an input report of the device at the link to that link's listeners.
        /// </summary>
        public static void SendInput(string linkName, byte[] data) {
            EventHandler<HidDataEventArgs> listeners;
            if (s_inputListeners.TryGetValue(linkName, out listeners) && (listeners != null)) {
                listeners(null, new HidDataEventArgs(data));
            }
        }

        private static IHidDevice Open(string linkName) {
            IHidDevice device;
            if (!s_devices.TryGetValue(linkName, out device)) {
                throw new IOException("No device is connected at " + linkName + ".");
            }
            return device;
        }
    }
}
