using System.Threading;
using Saitek.Devices;
using Stubs;

namespace Saitek.ProfileControl {
    /// <summary>
    /// Sends feature reports to one device and reads its answers.
    /// </summary>
    public class ProfileDevice {
        public ProfileDevice(Device device) {
            this.Device = device;
        }

        public Device Device { get; private set; }

        /// <summary>
        /// Returns 0 when the device took the report.
        /// </summary>
        public int SetFeature(byte[] report) {
            return SetFeature(report, 0, 0);
        }

        /// <summary>
        /// Sends the report, again up to retries times while the device does not take it, and
        /// waits delay milliseconds after each sending so that the answer is ready to be read.
        /// </summary>
        public int SetFeature(byte[] report, int delay, int retries) {
            int result = HidLayer.SetFeature(this.Device.LinkName, report);
            Thread.Sleep(delay);

            for (int i = 0; (i < retries) && (result != 0); i++) {
                result = HidLayer.SetFeature(this.Device.LinkName, report);
                Thread.Sleep(delay);
            }

            return result;
        }

        public byte[] GetFeature(byte reportId) {
            return HidLayer.GetFeature(this.Device.LinkName, reportId);
        }
    }
}
