using System;
using System.Collections.Generic;

using Saitek.Devices;
using Saitek.Devices.Sensors;
using Saitek.ProfileControl;
using Saitek.ProfileControl.StoredProfiles;
using Stubs;

namespace Saitek.RATPro {
    /// <summary>
    /// The base of the mouse device interfaces: it connects to a device of its kind when the
    /// device is plugged in, and leaves the device's own protocol to the derived class.
    /// </summary>
    public abstract class RatProInterface : IDisposable {
        private readonly byte m_programmableSectionCount;

        private readonly List<SupportedSensors> m_supportedSensors = new List<SupportedSensors>();

        public event EventHandler FactoryReset;

        protected RatProInterface(byte profileSlotCount, byte programmableSectionCount, Guid alias, Guid bAlias) {
            this.ProfileSlotCount = profileSlotCount;
            m_programmableSectionCount = programmableSectionCount;
            this.Alias = alias;
            this.BAlias = bAlias;

            HidLayer.DeviceAdded += Event_OnDeviceAdded;
        }

        public byte ProfileSlotCount { get; private set; }

        public Guid Alias { get; private set; }

        public Guid BAlias { get; private set; }

        /// <summary>
        /// The device this interface talks to; null until a valid device is plugged in.
        /// </summary>
        public ProfileDevice ProfileDevice { get; private set; }

        public SupportedSensors Sensor { get; protected set; }

        /// <summary>
        /// The device's controls, keyed by the index of their programmable section.
        /// </summary>
        public Dictionary<int, ControlAssignment> ControlAssignments { get; protected set; }

        public abstract byte SelectedProfile { get; }

        public abstract string XmlRootTag { get; }

        public abstract ISensorSettings GetSensorSettings(SupportedSensors sensor);

        public abstract string GetProfileName(byte profileSlot);

        public abstract ushort GetFirmwareVersion();

        public abstract bool GetSelectedProfile(out byte profileSlot);

        public abstract bool SetSelectedProfile(byte profileSlot);

        public abstract bool IsDeviceValid(Device value);

        public abstract void SendProfileToDevice(ProfileDoc profile, ProfileDevice profileDevice, byte profileSlot);

        public abstract void ResetToFactoryDefaults();

        public abstract Guid GetProfileId(byte profileSlot);

        protected abstract void ClearProfile(ProfileDevice device, byte profileSlot, SupportedSensors sensor);

        protected abstract SupportedSensors GetInstalledSensor(ProfileDevice device);

        protected abstract List<byte[]> BuildSettingResetPackets(SupportedSensors sensor);

        public void AddSupportedSensor(SupportedSensors sensor) {
            if (!m_supportedSensors.Contains(sensor)) {
                m_supportedSensors.Add(sensor);
            }
        }

        /// <summary>
        /// The device's profile button was pressed: the slot becomes the selected one.
        /// </summary>
        public void SelectProfile(byte profileSlot) {
            SetSelectedProfile(profileSlot);
        }

        public void ClearProfile(byte profileSlot) {
            if (this.ProfileDevice != null) {
                ClearProfile(this.ProfileDevice, profileSlot, this.Sensor);
            }
        }

        public virtual void Dispose() {
            HidLayer.DeviceAdded -= Event_OnDeviceAdded;
        }

        protected void FireFactoryReset() {
            if (FactoryReset != null) {
                FactoryReset(this, EventArgs.Empty);
            }
        }

        protected virtual void Event_OnDeviceAdded(object sender, DeviceChangeEventArgs e) {
            if (IsDeviceValid(e.Device)) {
                this.ProfileDevice = new ProfileDevice(e.Device);
                this.Sensor = GetInstalledSensor(this.ProfileDevice);
            }
        }

        /// <summary>
        /// Builds the stored profile: the doc's name and commands, and in section i the command
        /// that the doc assigns to the control of ControlAssignments[i].
        /// </summary>
        protected void GetProfilePackets(ProfileDoc doc, ISensorSettings sensorSettings, byte profileSlot, out Profile storedProfile) {
            storedProfile = new Profile(doc.CurrentProfile.Name, m_programmableSectionCount);
            storedProfile.Commands.AddRange(doc.CurrentProfile.Commands);

            for (int i = 0; i < m_programmableSectionCount; i++) {
                ControlAssignment control;
                if (this.ControlAssignments.TryGetValue(i, out control)) {
                    storedProfile.ProgrammableSections[i].Assignment = doc.GetAssignedCommand(control);
                }
            }
        }
    }
}
