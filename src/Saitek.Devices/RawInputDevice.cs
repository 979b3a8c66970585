using System;
using Stubs;

namespace Saitek.Devices {
    /// <summary>
    /// Hands on the input reports of the device at one link once StartListenInput is called,
    /// until it is disposed.
    /// </summary>
    public class RawInputDevice : IDisposable {
        private readonly string m_linkName;

        public event EventHandler<HidDataEventArgs> HidDataReceived;

        public RawInputDevice(string linkName) {
            m_linkName = linkName;
        }

        public void StartListenInput() {
            HidLayer.AddInputListener(m_linkName, Event_InputReport);
        }

        public void Dispose() {
            HidLayer.RemoveInputListener(m_linkName, Event_InputReport);
        }

        private void Event_InputReport(object sender, HidDataEventArgs e) {
            if (HidDataReceived != null) {
                HidDataReceived(this, e);
            }
        }
    }
}
