/*
 * Drives a mouse with four profile slots through HID feature reports, as a singleton created on
 * first use. Each device call writes a command with SetFeature and, where a reply is expected,
 * polls GetFeature with short sleeps until the header matches or the tries run out. m_profileData
 * caches a 733-byte profile block per slot. SendProfileToDevice sends the name and macros first,
 * then rebuilds the block from the cache plus sensor settings, button programming, feature mapping
 * and LED effect, writes it and asks the device to reload. A raw input listener, created when the
 * device arrives, reports profile switches, calibration progress and DPI level changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Saitek.Devices;
using Saitek.Devices.Settings;

using Saitek.ProfileControl;
using Saitek.ProfileControl.StoredProfiles;
using Saitek.ProfileEditorControl;
using Saitek.RATPro;
using RAT6P.Pages.Programming.PMW3389;
using Saitek.Devices.FeatureMapping;

using SaiNode.Schema.SD.Authoring;
using SaiNode.Schema.SD.Directional;
using SaiNode.Schema.SD.PersistRole;

using System.Threading;
using Saitek.Branding.Mainstream;
using Pr0fileEditorForms;
using RAT6P.Pages.Programming;
using Saitek.Devices.Sensors;
using Saitek.Devices.Sensors.PMW3389;

using Action = Saitek.ProfileControl.StoredProfiles.Action;

namespace RAT6P {
    public partial class Rat6PInterface : RatProInterface {
        /// <summary>
        /// Button numbers 0 to 10 index storedProfile.ProgrammableSections and key
        /// ControlAssignments. Undefined (11) fills the record positions in m_buttonIdMap that have
        /// no button. UnSelected (255) marks a feature that has no default button.
        /// </summary>
        public enum ButtonId : byte {
            RightMouseButton = 0,
            ScrollWheelClick,
            Back,
            Forwards,
            PrecisionAimButton,
            DpiUpButton,
            DpiDownButton,
            ThumbWheelRight,
            ThumbWheelLeft,
            ScrollWheelForwards,
            ScrollWheelBack,
            Undefined,
            UnSelected = 255
        }

        /// <summary>
        /// Eleven sections, one for each ButtonId from 0 to 10; the count is passed to the base
        /// constructor.
        /// </summary>
        public const int PROGRAMMABLE_SECTION_COUNT = 0x0B;

        /// <summary>
        /// Sizes m_profileData and m_selectedDpiLevel, so a slot must be 0 to 3 wherever those
        /// arrays are indexed.
        /// </summary>
        public const int NUMBER_OF_PROFILE_SLOTS = 0x04;

        /// <summary>
        /// IsDeviceValid accepts only interface 1, column 3 of a matching device, so the hardware's
        /// other interfaces are ignored.
        /// </summary>
        public const byte PROFILE_DEVICE_INTERFACE_NUMBER = 0x01;

        public const byte PROFILE_DEVICE_INTERFACE_COLUMN = 0x03;

        private const string DEVICE_NAME = "RAT6P";

        private const string XML_ROOT_TAG = "RAT6P";

        /// <summary>
        /// Byte offset of the first 5-byte button record inside the profile block. The 13 records
        /// of m_buttonIdMap run from 0x50 to 0x90, just before the LED data at 0xA0.
        /// </summary>
        private const int INDEX_BUTTON = 0x50;

        /// <summary>
        /// Each record is a function code followed by four parameter bytes.
        /// </summary>
        private const int BUTTON_LENGTH = 5;
        
        /// <summary>
        /// Backing field for Instance, created on the first read.
        /// </summary>
        private static Rat6PInterface instance;
       
        /// <summary>
        /// Source of the poll rate, angle snap, lift height, DPI, Rotax, feature mapping, precision
        /// aim and LED values written into the profile block. It is saved before each send and
        /// reset on factory reset.
        /// </summary>
        private Pages.Programming.PMW3389.SensorSettings m_sensorSettings;

        /// <summary>
        /// Listens for input reports once a valid device arrives and is released in Dispose.
        /// </summary>
        private RawInputDevice m_rawInputDevice = null;

        public static readonly Guid RAT6P_BALIAS = new Guid("FD2B497A-0963-4835-82BA-2F3303D37476");
        
        public static readonly Guid RAT6P_ALIAS = new Guid("A7F481F2-74A0-4411-8820-E5606B8E2CD1");

        /// <summary>
        /// Order of the 13 button records in the profile block. Position p lies at 0x50 + 5 * p, so
        /// Back at position 3 starts at 0x5F. The Undefined entries at positions 0 and 5 keep those
        /// records in the count without ever writing them. ScrollWheelBack comes before
        /// ScrollWheelForwards here, unlike the enum. The position also numbers macros in
        /// SendCommandsToDevice.
        /// </summary>
        private ButtonId[] m_buttonIdMap = new ButtonId[] {
                                                                  ButtonId.Undefined,
                                                                  ButtonId.RightMouseButton,
                                                                  ButtonId.ScrollWheelClick,
                                                                  ButtonId.Back,
                                                                  ButtonId.Forwards,
                                                                  ButtonId.Undefined,
                                                                  ButtonId.PrecisionAimButton,
                                                                  ButtonId.DpiUpButton,
                                                                  ButtonId.DpiDownButton,
                                                                  ButtonId.ThumbWheelRight,
                                                                  ButtonId.ThumbWheelLeft,
                                                                  ButtonId.ScrollWheelBack,
                                                                  ButtonId.ScrollWheelForwards
                                                              };


        /// <summary>
        /// The buttons a feature can be mapped to, indexed by FeatureMap assignment.
        /// </summary>
        private ButtonId[] m_featureMappingButtons = new ButtonId[] {
                                                          ButtonId.RightMouseButton,
                                                          ButtonId.ScrollWheelClick,
                                                          ButtonId.Back,
                                                          ButtonId.Forwards,
                                                          ButtonId.PrecisionAimButton,
                                                          ButtonId.DpiUpButton,
                                                          ButtonId.DpiDownButton,
                                                          ButtonId.ThumbWheelLeft,
                                                          ButtonId.ThumbWheelRight,
                                                          ButtonId.ScrollWheelForwards,
                                                          ButtonId.ScrollWheelBack
                                                      };

        /// <summary>
        /// Per-slot copy of the last profile block read from the device or acknowledged by it. Null
        /// means not loaded yet, and GetProfileData then reads the device.
        /// </summary>
        private List<byte>[] m_profileData = new List<byte>[NUMBER_OF_PROFILE_SLOTS];

        /// <summary>
        /// These three events are raised from Event_HidDataReceived with null event args when the
        /// device reports calibration progress.
        /// </summary>
        public event EventHandler CalibrateStarted;

        public event EventHandler CalibrateSucceeded;

        public event EventHandler CalibrateFailed;

        /// <summary>
        /// Last slot known to be active, set by GetSelectedProfile and SetSelectedProfile, starting
        /// at 0. GetCurrentProfileData and DPI level reports use it without asking the device.
        /// </summary>
        private byte m_selectedProfileSlot;

        /// <summary>
        /// Last DPI level reported for each slot. 0xFF means no level has been reported since start
        /// or since a factory reset.
        /// </summary>
        private byte[] m_selectedDpiLevel = new byte[]{ 0xFF, 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// Passes the slot count, the section count and both GUIDs to the base, then creates the
        /// sensor settings that every profile writer reads.
        /// </summary>
        public Rat6PInterface()
          : 
            base(NUMBER_OF_PROFILE_SLOTS, PROGRAMMABLE_SECTION_COUNT, RAT6P_ALIAS, RAT6P_BALIAS) {
            m_sensorSettings = new Pages.Programming.PMW3389.SensorSettings();

            Sensor = SupportedSensors.LM78;

            AddSupportedSensor(Sensor);
            
            // Both scroll wheel directions share usage 0x00010038 and differ only by
            // AxisDirection: Left for forwards, Right for back.
            this.ControlAssignments = new Dictionary<int,ControlAssignment>{
                {(int)ButtonId.RightMouseButton, new ControlAssignment(0x00090002, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.ScrollWheelClick, new ControlAssignment(0x00090003, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.Back, new ControlAssignment(0x00090004, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.Forwards, new ControlAssignment(0x00090005, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.PrecisionAimButton, new ControlAssignment(0x00090006, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.DpiUpButton, new ControlAssignment(0x00090007, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.DpiDownButton, new ControlAssignment(0x00090008, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.ScrollWheelForwards, new ControlAssignment(0x00010038, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Directional, AxisDirection.Left)},
                {(int)ButtonId.ScrollWheelBack, new ControlAssignment(0x00010038, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Directional, AxisDirection.Right)},
                {(int)ButtonId.ThumbWheelRight, new ControlAssignment(0x00090009, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)},
                {(int)ButtonId.ThumbWheelLeft, new ControlAssignment(0x0009000A, UIElementDescriptor.GameControllerButtonBand, EnumRoleType.Range)}
            };
        }

        /// <summary>
        /// Creates the instance on first access and returns that same instance afterwards.
        /// </summary>
        public static Rat6PInterface Instance {
            get {
                if (instance == null) {
                    instance = new Rat6PInterface();
                }
                return instance;
            }
        }

        /// <summary>
        /// Read by SendProfileDataToDevice. A value of 2 or 3 lets feature mappings override
        /// programmed commands on shared buttons; any other value lets commands override mappings.
        /// </summary>
        public int ButtonFor { get; set; }

        /// <summary>
        /// Queries the device on every read and also updates m_selectedProfileSlot. Returns 0xFF
        /// when the query fails.
        /// </summary>
        public override byte SelectedProfile {
            get {
                byte profileSlot = 0;
                GetSelectedProfile(out profileSlot);
                return profileSlot;
            }
        }

        public override string XmlRootTag {
            get {
                return XML_ROOT_TAG;
            }
        }

        /// <summary>
        /// Ignores the requested sensor, since only one settings object exists.
        /// </summary>
        public override ISensorSettings GetSensorSettings(SupportedSensors sensor) {
            return GetSensorSettings();
        }

        public ISensorSettings GetSensorSettings()
        {
            return m_sensorSettings;
        }


        /// <summary>
        /// Sends command 0x0C, 0xC4, 0x0C with the slot and 0x02, then polls feature 0x06 up to 100
        /// times, 200 ms apart. A reply must echo 0x06, 0xB0 and the slot, and byte 3 must hold the
        /// checksum of the 47 bytes from byte 4, the same block layout SetProfileName writes.
        /// Returns an empty string when the device is absent, the write fails, no valid reply
        /// arrives or an exception is shown.
        /// </summary>
        public override string GetProfileName(byte profileSlot) {
            string profileName = string.Empty;

            try {
                // Send the request
                if (this.ProfileDevice != null) {
                    byte[] reportByte = {
					                        0x0C, 0xC4, 0x0C, profileSlot, 0x02
                                        };
                    if (this.ProfileDevice.SetFeature(reportByte, 200, 0) == 0) {
                        // Get the profile name
                        for (int i = 0; i < 100; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x06);
                            if ((data[0] == 0x06) &&
                                (data[1] == 0xB0) &&
                                (data[2] == profileSlot) &&
                                (data[3] == GetCheckSum(data, 4, 47))
                            ) {
                                // A valid reply whose checksum is 0x2F or 0 still ends the polling
                                // but leaves the name empty. Otherwise the string is read from
                                // byte 5, after the length byte at byte 4.
                                if ((data[3] != 0x2F) && (data[3] != 0x00)) {
                                    profileName = ProfileStrings.GetString(data, 5);
                                }
                                break;
                            }
                            else {
                                System.Threading.Thread.Sleep(200);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, string.Format(Pr0fileEditorForms.Localize.ProfileNameNotRetrieveException, profileSlot));
            }

            return profileName;
        }

        /// <summary>
        /// Polls feature 0x0C up to 20 times, 50 ms apart, for a reply starting 0xB0, 0x55, 0xAA.
        /// The version is the single byte after that header, so results range from 0 to 255, and 0
        /// also stands for failure.
        /// </summary>
        public override ushort GetFirmwareVersion() {
            ushort firmwareVersion = 0;

            try {
                // Send the request
                if (this.ProfileDevice != null) {
                    byte[] reportByte = { 0x0C, 0xC4, 0x08 };
                    if (this.ProfileDevice.SetFeature(reportByte, 50, 0) == 0) {
                        // Get the firmware version
                        for (int i = 0; i < 20; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x0C);
                            if ((data[0] == 0xB0) &&
                                (data[1] == 0x55) &&
                                (data[2] == 0xAA)
                            ) {
                                firmwareVersion = data[3];
                                break;
                            }
                            else {
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.FirmwareVersionNotRetrieveException);
            }

            return firmwareVersion;
        }

        /// <summary>
        /// Sends command 0x16, then polls feature 0x0C up to 20 times, 50 ms apart, for a reply
        /// starting 0xB0, 0xC6 with the slot in byte 2. On success m_selectedProfileSlot is
        /// updated. On failure the out slot is 0xFF and the field keeps its old value.
        /// </summary>
        public override bool GetSelectedProfile(out byte profileSlot) {
            bool success = false;

            profileSlot = 0xFF;

            try {
                if (this.ProfileDevice != null) {
                    byte[] reportByte = { 0x0C, 0xC4, 0x16 };
                    if (this.ProfileDevice.SetFeature(reportByte, 50, 0) == 0) {
                        for (int i = 0; (i < 20) && !success; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x0C);
                            if ((data[0] == 0xB0) &&
                                (data[1] == 0xC6)
                                ) {
                                profileSlot = data[2];
                                m_selectedProfileSlot = profileSlot;
                                success = true;
                            }
                            else {
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.SelectedProfileNotRetrieveException);
            }

            return success;
        }

        /// <summary>
        /// Sends command 0x07 with the slot and waits for no reply. Success only means the report
        /// was accepted, and m_selectedProfileSlot is updated straight away.
        /// </summary>
        public override bool SetSelectedProfile(byte profileSlot) {
            bool success = false;

            try {
                if (this.ProfileDevice != null) {
                    byte[] reportByte = { 0x0C, 0xC4, 0x07, profileSlot };
                    if (this.ProfileDevice.SetFeature(reportByte) == 0) {
                        m_selectedProfileSlot = profileSlot;
                        success = true;
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.SelectedProfileNotSetException);
            }

            return success;
        }

        /// <summary>
        /// Builds a 47-byte block: byte 0 holds the name length times two, and the string is
        /// written from byte 1, so "Work" gives a length byte of 8. The report is 0x06, 0x00, slot,
        /// checksum, block. The acknowledgement on feature 0x0C must show 0xB0, 0x06 and the slot
        /// with bytes 3 and 4 equal; it is polled up to 5 times, 300 ms apart. A null name throws
        /// inside the try and shows a message.
        /// </summary>
        public bool SetProfileName(byte profileSlot, string profileName) {
            bool success = false;

            try {
                if (this.ProfileDevice != null) {
                    var dataBytes = new byte[47];

                    dataBytes[0] = (byte)(profileName.Length * 2);
                    ProfileStrings.SetString(dataBytes, 1, profileName);

                    var reportByte = new List<byte>();

                    reportByte.Add(0x06);
                    reportByte.Add(0x00);
                    reportByte.Add(profileSlot);
                    reportByte.Add(GetCheckSum(dataBytes, 0, 47));
                    reportByte.AddRange(dataBytes);

                    if (this.ProfileDevice.SetFeature(reportByte.ToArray(), 300, 0) == 0) {
                        for (int i = 0; (i < 5) && !success; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x0C);
                            if ((data[0] == 0xB0) &&
                                (data[1] == 0x06) &&
                                (data[2] == profileSlot) &&
                                (data[3] == data[4])
                                ) {
                                success = true;
                            }
                            else {
                                System.Threading.Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.ProfileNameNotSetException);
            }

            return success;
        }

        /// <summary>
        /// Returns a copy of the cached block, or reads the device and caches a copy of what it
        /// got, so callers may change the returned array without touching the cache. Returns null
        /// when the read fails and leaves the slot uncached, so the next call retries. A slot above
        /// 3 throws IndexOutOfRangeException, which is not caught here.
        /// </summary>
        public byte[] GetProfileData(byte profileSlot) {
            byte[] profileData = null;

            if (m_profileData[profileSlot] != null) {
                profileData = m_profileData[profileSlot].ToArray();
            }
            else if (ReadProfileData(profileSlot, out profileData)) {
                m_profileData[profileSlot] = new List<byte>();
                m_profileData[profileSlot].AddRange(profileData);
            }

            return profileData;
        }

        /// <summary>
        /// The cache is replaced, or created for a slot not cached yet, only after the device
        /// acknowledges the write.
        /// </summary>
        public bool SetProfileData(byte profileSlot, byte[] profileData) {
            bool success = false;

            if (WriteProfileData(profileSlot, profileData)) {
                // Stores a copy, so later changes to the caller's array do not reach the cache.
                m_profileData[profileSlot] = new List<byte>();
                m_profileData[profileSlot].AddRange(profileData);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Uses m_selectedProfileSlot as last recorded, without querying the device.
        /// </summary>
        public byte[] GetCurrentProfileData() {
            return GetProfileData(m_selectedProfileSlot);
        }

        /// <summary>
        /// Sends command 0x00 and waits for no reply. It is called after each successful profile
        /// block write and after a successful clear.
        /// </summary>
        public bool ReloadData() {
            bool success = false;
            try {
                if (this.ProfileDevice != null) {
                    byte[] reportByte = { 0x0C, 0xC4, 0x00 };
                    if (this.ProfileDevice.SetFeature(reportByte) == 0) {
                        success = true;
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.DataNotReloadException);
            }

            return success;
        }

        /// <summary>
        /// Uses the same framing as the profile write, with report 0x04 and the macro number in
        /// place of the slot. The acknowledgement must echo 0xB0, 0x04 and the macro number with
        /// bytes 3 and 4 equal. A null macroData throws inside the try and shows a message.
        /// </summary>
        public bool SetMacroData(byte macroNumber, byte[] macroData) {
            bool success = false;

            try {
                if (this.ProfileDevice != null) {
                    var reportByte = new List<byte>();

                    reportByte.Add(0x04);
                    reportByte.Add(0x00);
                    reportByte.Add(macroNumber);
                    reportByte.Add(GetCheckSum(macroData, 0, macroData.Length));
                    reportByte.AddRange(macroData);

                    if (this.ProfileDevice.SetFeature(reportByte.ToArray(), 300, 0) == 0) {
                        for (int i = 0; (i < 5) && !success; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x0C);
                            if ((data[0] == 0xB0) &&
                                (data[1] == 0x04) &&
                                (data[2] == macroNumber) &&
                                (data[3] == data[4])
                            ) {
                                success = true;
                            }
                            else {
                                System.Threading.Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, string.Format(Pr0fileEditorForms.Localize.MacroDataNotSetException, macroNumber));
            }

            return success;
        }

        /// <summary>
        /// Reads from offset 3 of the current slot's block and returns (Distance)255 when no block
        /// is available.
        /// </summary>
        public LiftHeight.Distance GetCurrentLiftHeight() {
            LiftHeight.Distance liftHeight = (LiftHeight.Distance)(byte.MaxValue);

            byte[] profileData = GetCurrentProfileData();
            if (profileData != null) {
                liftHeight = LiftHeight.Deserialize(profileData, 3);
            }

            return liftHeight;
        }

        /// <summary>
        /// Writes the current lift height setting into every slot's block at offset 3, then writes
        /// and reloads each slot on its own. Slots without data are skipped silently. A failed
        /// write or reload shows a message, and the loop moves on to the next slot.
        /// </summary>
        public void SetLiftHeight() {
            for (byte profileSlot = 0x00; profileSlot < NUMBER_OF_PROFILE_SLOTS; profileSlot++) {
                byte[] profileData = GetProfileData(profileSlot);
                if (profileData != null) {
                    UpdateProfileDataForLiftOffHeight(profileData, 3);

                    if (SetProfileData(profileSlot, profileData)) {
                        if (!ReloadData()) {
                            MessageBox.Show("SetLiftHeight", Pr0fileEditorForms.Localize.ProfileNotReloaded);
                        }
                    }
                    else {
                        MessageBox.Show("SetLiftHeight", Pr0fileEditorForms.Localize.ProfileNotApplied);
                    }
                }
            }
        }

        /// <summary>
        /// Byte 7 is read as signed, so 0xFB gives -5. Returns 0 when no block is available, which
        /// looks the same as a stored angle of 0.
        /// </summary>
        public int GetCurrentRotax() {
            int angle = 0;

            byte[] profileData = GetCurrentProfileData();

            if(profileData != null) {
                angle =  (sbyte)profileData[7];
            }

            return angle;
        }

        /// <summary>
        /// Does the same per-slot write and reload as SetLiftHeight, for the Rotax angle at offset
        /// 7.
        /// </summary>
        public void SetRotax()
        {
            for (byte profileSlot = 0x00; profileSlot < NUMBER_OF_PROFILE_SLOTS; profileSlot++)
            {
                byte[] profileData = GetProfileData(profileSlot);
                if (profileData != null)
                {
                    UpdateProfileDataForRotax(profileData, 7);

                    if (SetProfileData(profileSlot, profileData))
                    {
                        if (!ReloadData())
                        {
                            MessageBox.Show("SetRotax", Pr0fileEditorForms.Localize.ProfileNotReloaded);
                        }
                    }
                    else
                    {
                        MessageBox.Show("SetRotax", Pr0fileEditorForms.Localize.ProfileNotApplied);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a fixed calibration command and returns once it is accepted. Progress and outcome
        /// arrive later as input reports, which Event_HidDataReceived turns into CalibrateStarted,
        /// CalibrateSucceeded or CalibrateFailed.
        /// </summary>
        public bool StartCalibrate() {
            bool success = false;
            try {
                byte[] reportByte = { 0x0C, 0xC4, 0x06,0x07,0x00,0x00,0x00,0x00,0x00 };

                if (this.ProfileDevice != null) {
                    if (this.ProfileDevice.SetFeature(reportByte) == 0) {
                        success = true;
                    }
                }
            }

            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.CalibrationNotStartException);
            }

            return success;
        }

        /// <summary>
        /// The vendor id, one of the two product ids, the interface number and the interface column
        /// must all match.
        /// </summary>
        public override bool IsDeviceValid(Device value) {
            bool valid = false;

            if (value.Vid == 0x12CF) {
                if ((value.Pid == 0x0C04) || (value.Pid == 0x0398)) {
                    if (value.Interface == PROFILE_DEVICE_INTERFACE_NUMBER && value.InterfaceColumn == PROFILE_DEVICE_INTERFACE_COLUMN ) {
                        valid = true;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Order matters here. Sensor settings are saved before the stored profile is built from
        /// them, and the name must be acknowledged before macros and then the profile block are
        /// sent. If the name write fails, nothing else is sent for this slot.
        /// </summary>
        public override void SendProfileToDevice(ProfileDoc profile, ProfileDevice profileDevice, byte profileSlot) {
            m_sensorSettings.SaveProfileSettings();

            Profile storedProfile = GetStoredProfile(profile, m_sensorSettings, profileSlot);

            if (SetProfileName(profileSlot, profile.CurrentProfile.Name)) {
                SendCommandsToDevice(profileSlot, storedProfile);
                SendProfileDataToDevice(profileSlot, storedProfile);
            }
            else{
                MessageBox.Show("SendProfileToDevice", Pr0fileEditorForms.Localize.ProfileNameNotSet);
            }
        }

        /// <summary>
        /// Resets the sensor settings and raises the factory reset event. Then, for each slot, it
        /// calls ClearProfile, drops the cached block so the next GetProfileData reads the device
        /// again, and forgets the slot's DPI level.
        /// </summary>
        public override void ResetToFactoryDefaults() {
            m_sensorSettings.ResetToDefaults();
            FireFactoryReset();

            for (byte profileSlot = 0x00; profileSlot < ProfileSlotCount; profileSlot++) {
                ClearProfile(profileSlot);
                if (m_profileData[profileSlot] != null) {
                    m_profileData[profileSlot].Clear();
                    m_profileData[profileSlot] = null;
                }

                m_selectedDpiLevel[profileSlot] = 0xFF;
            }
            MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.FactoryDefaultReset);
        }

        /// <summary>
        /// Returns a new random Guid on every call for a slot whose name is non-empty and does not
        /// contain "error" in any letter case, so two calls for the same slot give different ids.
        /// Otherwise it returns Guid.Empty.
        /// </summary>
        public override Guid GetProfileId(byte profileSlot) {
            string profileName = GetProfileName(profileSlot);

            if (profileName != string.Empty)
            {
                if(!profileName.ToLower().Contains("error"))
                {
                  return Guid.NewGuid();
                }  
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Releases the raw input listener before the base disposes of the rest.
        /// </summary>
        public override void Dispose() {
            if (m_rawInputDevice != null) {
                m_rawInputDevice.Dispose();
                m_rawInputDevice = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Sends clear command 0x17 for the slot, then polls the given device's feature 0x0C up to
        /// 10 times, 100 ms apart, for 0xB0 followed by the slot. Only a matching reply triggers
        /// ReloadData. Nothing is returned, so a timeout goes unnoticed by callers.
        /// </summary>
        protected override void ClearProfile(ProfileDevice device, byte profileSlot, SupportedSensors sensor) {
            try {
                // Send the request
                byte[] reportByte = { 0x0C, 0xC4, 0x17, profileSlot };
                if (device.SetFeature(reportByte, 100, 0) == 0) {
                    for (int i = 0; i < 10; i++) {
                        byte[] data = device.GetFeature(0x0c);
                        if ((data[0] == 0xB0) &&
                            (data[1] == profileSlot)) {
                            ReloadData();
                            break;
                        }
                        else {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.ProfileClearingException);
            }
        }

        /// <summary>
        /// Lets the base handle the arrival first. For a valid device it then starts the raw input
        /// listener and reads each of the four slots into the cache. Exceptions here are dropped
        /// without a message. A slot whose read fails stays uncached and is read again on its next
        /// use.
        /// </summary>
        protected override void Event_OnDeviceAdded(object sender, DeviceChangeEventArgs e) {
            base.Event_OnDeviceAdded(sender, e);
            if (this.IsDeviceValid(e.Device)) {
                try {
                    // Create raw input device
                    m_rawInputDevice = new RawInputDevice(e.Device.LinkName);
                    m_rawInputDevice.HidDataReceived += new EventHandler<HidDataEventArgs>(Event_HidDataReceived);
                    m_rawInputDevice.StartListenInput();

                    // Read profile data
                    for (int i = 0; i < NUMBER_OF_PROFILE_SLOTS; i++) {
                        GetProfileData((byte)i);
                    }
                }
                catch {
                }
            }
        }

        protected void Event_HidDataReceived(object sender, HidDataEventArgs e) {
            // Input reports starting with 0x03 carry device notices chosen by byte 1: 0xA2 is a
            // profile switch to the slot in byte 2, 0xAB is a calibration state (0 started, 1
            // succeeded, 2 failed, other values ignored), and 0xA3 is a DPI level.
            if ((e.Data[0] == 0x03) && (e.Data[1] == 0xA2)) {
                SelectProfile(e.Data[2]);
            }
            if ((e.Data[0] == 0x03) && (e.Data[1] == 0xAB)) {
                switch (e.Data[2]) {
                    case 0x00:
                        if (CalibrateStarted != null) {
                            CalibrateStarted(this, null);
                        }
                        break;

                    case 0x01:
                        if (CalibrateSucceeded != null) {
                            CalibrateSucceeded(this, null);
                        }
                        break;

                    case 0x02:
                        if (CalibrateFailed != null) {
                            CalibrateFailed(this, null);
                        }
                        break;
                }
            }

            if ((e.Data[0] == 0x03) && (e.Data[1] == 0xA3)) {
                // The level is stored for the slot last recorded in m_selectedProfileSlot, not a
                // slot named in the report.
                m_selectedDpiLevel[m_selectedProfileSlot] = e.Data[2];
            }
        }

        /// <summary>
        /// Always LM78, whatever device is connected.
        /// </summary>
        protected override SupportedSensors GetInstalledSensor(ProfileDevice device) {
            return SupportedSensors.LM78;
        }

        /// <summary>
        /// Builds the reset packets from a fresh default settings object, leaving m_sensorSettings
        /// untouched; the sensor argument is not used.
        /// </summary>
        protected override List<byte[]> BuildSettingResetPackets(SupportedSensors ignore) {
            SensorSettings sensorSettings = new SensorSettings();

            sensorSettings.ResetToDefaults();
            return sensorSettings.ToFeatureBlock();
        }

        /// <summary>
        /// Keeps only the Profile that GetProfilePackets hands back through its out parameter.
        /// </summary>
        private Profile GetStoredProfile(ProfileDoc profile, ISensorSettings sensorSettings, byte profileSlot) {
            Profile storedProfile = null;

            GetProfilePackets(profile, sensorSettings, profileSlot, out storedProfile);

            return storedProfile;
        }

        /// <summary>
        /// Keeps the high nibble and replaces the low nibble with one bit for the poll rate: a byte
        /// of 0x31 at 500 Hz becomes 0x30 | 0x02 = 0x32. A rate outside the four cases leaves the
        /// low nibble at 0.
        /// </summary>
        private void UpdateProfileDataForPollRate(byte[] profileData, int index) {
            profileData[index] &= 0xF0;

            switch (m_sensorSettings.SensorData.PollRate.Value) {
                case PollRate.Hz.Hz1000:
                    profileData[index] |= 0x01;
                    break;

                case PollRate.Hz.Hz500:
                    profileData[index] |= 0x02;
                    break;

                case PollRate.Hz.Hz250:
                    profileData[index] |= 0x04;
                    break;

                case PollRate.Hz.Hz125:
                    profileData[index] |= 0x08;
                    break;
            }
        }

        /// <summary>
        /// Starts from the cached or device block, so bytes this method does not touch keep their
        /// values. It writes the poll rate at 0x00, angle snap at 0x02 and DPI pairs from 0x12. It
        /// resets every button record to its default before commands and feature mappings are
        /// applied, then writes LED data from 0xA0.
        /// </summary>
        private void SendProfileDataToDevice(byte profileSlot, Profile storedProfile) {
            byte[] profileData = GetProfileData(profileSlot);

            if (profileData != null) {
                UpdateProfileDataForPollRate(profileData, 0x00);
                UpdateProfileDataForAngleSnap(profileData, 0x02);
                UpdateProfileDataForDpi(profileData, 0x11);

                ResetProfileDataForButton(profileData, INDEX_BUTTON);

                // Both writers may claim the first byte of the same record, and the one called
                // second wins. With ButtonFor 2 or 3 the feature mapping is written last, and
                // UpdateProgrammingPage removes the overridden commands. Otherwise commands are
                // written last, and UpdateProfileSettingPage unassigns the overridden features.
                if ((ButtonFor == 0x02) || (ButtonFor == 0x03))
                {
                    var assignedProgrammingButtonIds = UpdateProfileDataForButton(profileData, INDEX_BUTTON, storedProfile);
                    var assignedFeatureMappingButtonIds = UpdateProfileDataForFeatureMapping(profileData, INDEX_BUTTON);

                    UpdateProgrammingPage(assignedProgrammingButtonIds, assignedFeatureMappingButtonIds);
                }
                else {
                    var assignedFeatureMappingButtonIds = UpdateProfileDataForFeatureMapping(profileData, INDEX_BUTTON);
                    var assignedProgrammingButtonIds = UpdateProfileDataForButton(profileData, INDEX_BUTTON, storedProfile);

                    UpdateProfileSettingPage(assignedProgrammingButtonIds, assignedFeatureMappingButtonIds);
                }
                UpdateProfileDataForLed(profileData, 0xA0);

                // The cache changes only after an acknowledged write, and ProfileApplied is shown
                // only when the reload is accepted too.
                if (SetProfileData(profileSlot, profileData)) {
                    if (ReloadData()) {
                        MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.ProfileApplied);
                    }
                    else {
                        MessageBox.Show("SendProfileToDevice", Pr0fileEditorForms.Localize.ProfileNotReloaded);
                    }
                }
                else {
                    MessageBox.Show("SendProfileToDevice", Pr0fileEditorForms.Localize.ProfileNotApplied);
                }
            }
            else {
                MessageBox.Show("SendProfileToDevice", Pr0fileEditorForms.Localize.ProfileDataNotGet);
            }
        }

        /// <summary>
        /// Builds and sends one macro for each mapped button whose programming classifies as a
        /// macro. The macro number is the button's position in m_buttonIdMap plus 13 per slot, so
        /// Back (position 3) in slot 2 is macro 3 + 26 = 29. Each non-empty action block of the
        /// command adds a header and its encoded steps. The result of SetMacroData is not checked.
        /// </summary>
        private void SendCommandsToDevice(byte profileSlot, Profile storedProfile) {
            var actionTypes = new Dictionary<ActionBlock.Type, byte>
                                  {
                                    {ActionBlock.Type.OnPress, 0x05},
                                    {ActionBlock.Type.Hold, 0x07},
                                    {ActionBlock.Type.Mouse, 0x01},
                                  };

            for (int i = 0; i < m_buttonIdMap.Length; i++) {
                ButtonId buttonId = m_buttonIdMap[i];
                if (buttonId != ButtonId.Undefined) {
                    if (GetProgrammedButtonFunctionCode(buttonId, storedProfile) == FUNCTIONCODE_MACRO) {
                        ProgrammableSection programmableSection = storedProfile.ProgrammableSections[(byte)buttonId];
                        if (programmableSection.IsAssigned) {
                            foreach (Command command in storedProfile.Commands) {
                                if (programmableSection.Assignment.Equals(command.Id)) {
                                    // The name area is 0x32 bytes and is repeated in every block
                                    // header after the length byte.
                                    var macroNameBytes = new byte[0x32];
                                    ProfileStrings.SetString(macroNameBytes, 0, command.Name);

                                    var macroData = new List<byte>();
                                    foreach (var actionType in actionTypes.Keys) {
                                        ActionBlock actionBlock = command.GetActionBlock(actionType);
                                        if (actionBlock != null && actionBlock.Count != 0) {
                                            var macroStepData = new List<byte>();
                                            foreach (Action action in actionBlock.Children) {
                                                switch (action.EndPoint) {
                                                    case Action.EndPointType.Key:
                                                        // A non-zero timeout becomes a 3-byte delay step
                                                        // placed before the key step: 0x01, then the
                                                        // timeout's low byte and high byte. A timeout above
                                                        // 0xFFFF makes Convert.ToByte throw.
                                                        if (action.Timeout != 0) {
                                                            macroStepData.Add(0x01);
                                                            macroStepData.Add(Convert.ToByte(action.Timeout & 0xFF));
                                                            macroStepData.Add(Convert.ToByte(action.Timeout >> 8));
                                                        }

                                                        // Usages 0xE0 to 0xE7 encode as 0x70 plus their
                                                        // offset when Value is 1, and as 0xF0 plus their
                                                        // offset otherwise, so 0xE2 gives 0x72 on press and
                                                        // 0xF2 on release.
                                                        switch (action.Usage) {
                                                            case 0xE0:
                                                            case 0xE1:
                                                            case 0xE2:
                                                            case 0xE3:
                                                            case 0xE4:
                                                            case 0xE5:
                                                            case 0xE6:
                                                            case 0xE7:
                                                                macroStepData.Add(action.Value == 0x01 ? (byte)(0x70 + action.Usage - 0xE0) : (byte)(0xF0 + action.Usage - 0xE0));
                                                                break;

                                                            default:
                                                                // Other usages from 0x04 to 0x6E keep their value on
                                                                // press and set bit 7 otherwise, so 0x04 gives 0x04
                                                                // and 0x84. Usages outside that range add no key
                                                                // step, though a delay step already added stays.
                                                                if (action.Usage >= 0x04 && action.Usage <= 0x6E) {
                                                                    macroStepData.Add(action.Value == 0x01 ? (byte)(action.Usage) : (byte)(action.Usage | 0x80));
                                                                }
                                                                break;
                                                        }
                                                        break;

                                                    case Action.EndPointType.Modifier:
                                                        if (action.Timeout != 0) {
                                                            macroStepData.Add(0x01);
                                                            macroStepData.Add(Convert.ToByte(action.Timeout & 0xFF));
                                                            macroStepData.Add(Convert.ToByte(action.Timeout >> 8));
                                                        }

                                                        // On page 0x01 only usage 0x38 is encoded: Value 1
                                                        // becomes 0xFE and 0xFF becomes 0x7E. Any other
                                                        // value adds nothing.
                                                        switch (action.Page) {
                                                            case 0x01:
                                                                switch (action.Usage) {
                                                                    case 0x38:
                                                                        switch (action.Value) {
                                                                            case 0x01:
                                                                                macroStepData.Add(0xFE);
                                                                                break;

                                                                            case 0xFF:
                                                                                macroStepData.Add(0x7E);
                                                                                break;
                                                                        }
                                                                        break;
                                                                }
                                                                break;

                                                            case 0x09:
                                                                // Page 0x09 usages encode as 0x78 plus usage minus 1
                                                                // when Value is 1, and as 0xF8 plus usage minus 1
                                                                // otherwise, so usage 2 gives 0x79 or 0xF9.
                                                                macroStepData.Add(action.Value == 0x01 ? (byte)(0x78 + action.Usage - 0x01) : (byte)(0xF8 + action.Usage - 0x01));
                                                                break;
                                                        }
                                                        break;

                                                    case Action.EndPointType.DPI:
                                                        // A DPI step is 8 bytes: 0x03, the usage as a
                                                        // little-endian 16-bit value, then 0x00, 0x03 and
                                                        // three zero bytes.
                                                        macroStepData.Add(0x03);
                                                        macroStepData.Add((byte)(action.Usage & 0xFF));
                                                        macroStepData.Add((byte)(action.Usage >> 8));
                                                        macroStepData.Add(0x00);
                                                        macroStepData.Add(0x03);
                                                        macroStepData.Add(0x00);
                                                        macroStepData.Add(0x00);
                                                        macroStepData.Add(0x00);
                                                        break;
                                                }
                                            }

                                            // With PlayBack set, the OnPress block is tagged with
                                            // the Hold code 0x07 instead of 0x05.
                                            if (command.PlayBack && (actionType == ActionBlock.Type.OnPress)) {
                                                macroData.Add(actionTypes[ActionBlock.Type.Hold]);
                                            }
                                            else {
                                                macroData.Add(actionTypes[actionType]);
                                            }
                                            // After the type code the header holds 0x00, 0x03, the
                                            // byte length of the steps as little-endian 16 bits
                                            // (0x105 bytes gives 05 01), the name length byte, the
                                            // 50-byte name and then the steps.
                                            macroData.Add(0x00);
                                            macroData.Add(0x03);
                                            macroData.Add(Convert.ToByte(macroStepData.Count & 0xFF));
                                            macroData.Add(Convert.ToByte(macroStepData.Count >> 8));
                                            macroData.Add(Convert.ToByte(command.Name.Length * 2));

                                            macroData.AddRange(macroNameBytes);
                                            macroData.AddRange(macroStepData);
                                        }
                                    }

                                    SetMacroData(Convert.ToByte(i + (profileSlot * m_buttonIdMap.Length)), macroData.ToArray());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the whole byte: 0x80 when angle snap is on, 0x00 when it is off.
        /// </summary>
        private void UpdateProfileDataForAngleSnap(byte[] profileData, int index) {
            profileData[index] = (byte)(m_sensorSettings.SensorData.AngleSnap.Value ? 0x80 : 0x00);
        }

        /// <summary>
        /// Maps the four distances to 0 through 3. Any other value leaves the byte unchanged.
        /// </summary>
        private void UpdateProfileDataForLiftOffHeight(byte[] profileData, int index)
        {
            switch (m_sensorSettings.SensorData.LiftHeight.Value)
            {
                case LiftHeight.Distance.Height_1_5mm:
                    {
                        profileData[index] = 0x00;
                        break;
                    }

                case LiftHeight.Distance.Height_2_0mm:
                    {
                        profileData[index] = 0x01;
                        break;
                    }

                case LiftHeight.Distance.Height_2_5mm:
                    {
                        profileData[index] = 0x02;
                        break;
                    }

                case LiftHeight.Distance.Height_3_0mm:
                    {
                        profileData[index] = 0x03;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// The byte at the given offset is skipped, so with 0x11 the pairs start at 0x12. Each DPI
        /// entry adds Y then X in hundreds, so 1600 becomes 16. A value of 25600 or more makes
        /// Convert.ToByte throw.
        /// </summary>
        private void UpdateProfileDataForDpi(byte[] profileData, int index) {
            index++;
            foreach (DpiValue dpiValue in m_sensorSettings.SensorData.DpiValues.Values) {
                profileData[index++] = Convert.ToByte(dpiValue.YAxis / 100);
                 profileData[index++] = Convert.ToByte(dpiValue.XAxis / 100);
            }
        }

        /// <summary>
        /// Walks the records in m_buttonIdMap order, advancing 5 bytes for every position,
        /// Undefined included. Keyboard programming writes the whole record. Macro programming sets
        /// only the first byte to 0x06 and keeps the reset bytes after it. Any other button keeps
        /// its reset record. Returns the buttons it programmed.
        /// </summary>
        private List<ButtonId> UpdateProfileDataForButton(byte[] profileData, int index, Profile storedProfile) {
            var assignedProgrammingButtonIds = new List<ButtonId>();

            foreach (var buttonId in m_buttonIdMap) {
                if (buttonId != ButtonId.Undefined) {
                    byte functionCode = GetProgrammedButtonFunctionCode(buttonId, storedProfile);
                    switch (functionCode) {
                        case FUNCTIONCODE_KEYBOARD:
                            UpdateProfileDataForButtonKeyboard(profileData, index, buttonId, storedProfile);
                            assignedProgrammingButtonIds.Add(buttonId);
                            break;
                        case FUNCTIONCODE_MACRO:
                            profileData[index] = functionCode;
                            assignedProgrammingButtonIds.Add(buttonId);
                            break;
                        default:
                            break;
                    }
                }
                index += BUTTON_LENGTH;
            }

            return assignedProgrammingButtonIds;
        }

        /// <summary>
        /// The record is 0x02, a modifier bitmask, then up to three keycodes, with unused bytes
        /// left at zero. Actions are deduplicated by usage, keeping the first, so a press and
        /// release of one key count once. Modifier usage 0xE0 + n sets bit n, so 0xE0 with key 0x06
        /// gives 02 01 06 00 00. GetProgrammedButtonFunctionCode returns the keyboard code only for
        /// at most three keys, which keeps keycodes within bounds. A button with no matching
        /// command gets 02 00 00 00 00.
        /// </summary>
        private void UpdateProfileDataForButtonKeyboard(byte[] profileData, int index, ButtonId buttonId, Profile storedProfile) {
            byte modifiers = 0x00;
            var keycodes = new byte[3];

            ProgrammableSection programmableSection = storedProfile.ProgrammableSections[(byte)buttonId];
            if (programmableSection.IsAssigned) {
                foreach (Command command in storedProfile.Commands) {
                    if (programmableSection.Assignment.Equals(command.Id)) {
                        ActionBlock actionBlock = command.GetActionBlock(ActionBlock.Type.OnPress);
                        if (actionBlock != null && actionBlock.Count != 0 && actionBlock.Children.Count != 0) {
                            var groupedActions = actionBlock.Children.GroupBy(a => a.Usage).Select(g => g.First()).ToList();
                            int keycodesIndex = 0;
                            foreach (Action action in groupedActions) {
                                if ((action.Usage >= 0xE0) && (action.Usage <= 0xE7)) {
                                    modifiers |= (byte)(1 << (action.Usage - 0xE0));
                                }
                                else {
                                    if ((action.Usage >= 0x04) && (action.Usage <= 0x6E)) {
                                        keycodes[keycodesIndex++] = (byte)action.Usage;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            profileData[index++] = 0x02;
            profileData[index++] = modifiers;
            profileData[index++] = keycodes[0];
            profileData[index++] = keycodes[1];
            profileData[index++] = keycodes[2];
        }

        /// <summary>
        /// Writes one 191-byte record per colour zone from 0xA0 for every effect except the default
        /// one, which writes a single 0x00 per zone. Three zones fill 3 × 191 = 573 bytes, ending
        /// at 0xA0 + 573 = 733, the block length. colorZoneMap has three entries, so a fourth zone
        /// throws.
        /// </summary>
        private void UpdateProfileDataForLed(byte[] profileData, int index)
        {
            // In the On and Pulsing effects, record i takes its colour from zone colorZoneMap[i],
            // so record 0 uses zone 1.
            int[] colorZoneMap = new int[] { 1, 2, 0 };

			for (int i = 0; i < m_sensorSettings.ColourZones.Count; i++){
				int colorZoneMapIndex = colorZoneMap[i];
				switch (m_sensorSettings.LedEffect.CurrentEffectType) {
                    default: {
                            profileData[index++] = 0x00;
                            break;
                        }

					case LedEffect.EffectType.On: {
								profileData[index++] = 0x01;
								profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].R;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].G;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].B;
					            // The skip pads the On record to 191 bytes: 5 written plus 186
					            // skipped.
					            index += 186;
						    }
						    break;
                    
                    case LedEffect.EffectType.Pulsing: {
                                profileData[index++] = 0x02;
                                index += 4;
                                // Pulsing speed is stored divided by 1000, low byte first, so a
                                // speed of 2000 gives 02 00. Written and skipped bytes again total
                                // 191.
                                profileData[index++] = (byte) (m_sensorSettings.LedEffect.Speed / 1000 & 0xFF);
                                profileData[index++] = (byte) (m_sensorSettings.LedEffect.Speed / 1000 >> 8);
                                index += 4;
                                profileData[index++] = 0x01;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].R;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].G;
					            profileData[index++] = m_sensorSettings.ColourZones[colorZoneMapIndex].B;
					            index += 175;
						    }
						    break;
                    
                    case LedEffect.EffectType.Wave: {
                                profileData[index++] = 0x03;
                                index += 51;
                                // Wave speed is stored divided by 7, low byte first. Brightness is
                                // repeated ten times, 4 bytes apart, and the record still totals
                                // 191 bytes.
                                profileData[index++] = (byte)(m_sensorSettings.LedEffect.Speed / 7 & 0xFF);
                                profileData[index++] = (byte)(m_sensorSettings.LedEffect.Speed / 7 >> 8);
                                index++;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            index += 3;
                                index += 96;
						    }
						    break;

					case LedEffect.EffectType.Marquee: {
                                // Marquee and Lightshow share type byte 0x05 and the same layout.
                                // Marquee writes zones 0, 1 and 2 in fixed order in every record.
                                // The speed per zone is written twice: a speed of 3000 over three
                                // zones gives 1000, stored as E8 03 E8 03.
                                profileData[index++] = 0x05;
                                index += 141;

					            profileData[index++] = (byte)(this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count & 0xFF);
					            profileData[index++] = (byte)(this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count >> 8);
					            profileData[index++] = (byte)(this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count & 0xFF);
					            profileData[index++] = (byte)(this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count >> 8);

                                profileData[index++] = 0x3;
                                index += 4;

					            profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[0].R;
					            profileData[index++] = m_sensorSettings.ColourZones[0].G;
					            profileData[index++] = m_sensorSettings.ColourZones[0].B;

					            profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[1].R;
					            profileData[index++] = m_sensorSettings.ColourZones[1].G;
					            profileData[index++] = m_sensorSettings.ColourZones[1].B;

					            profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[2].R;
					            profileData[index++] = m_sensorSettings.ColourZones[2].G;
					            profileData[index++] = m_sensorSettings.ColourZones[2].B; 
					            
                                index += 28;
                            }
                            break;

					case LedEffect.EffectType.Lightshow: {
                                profileData[index++] = 0x05;
                                index += 141;

					            profileData[index++] = (byte) (this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count & 0xFF);
					            profileData[index++] = (byte) (this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count >> 8);
					            profileData[index++] = (byte) (this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count & 0xFF);
					            profileData[index++] = (byte) (this.m_sensorSettings.LedEffect.Speed / this.m_sensorSettings.ColourZones.Count >> 8);

                                profileData[index++] = 0x3;
                                index += 4;

					            profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            // Lightshow rotates the zones by record: record 1 uses zones 1, 2,
					            // 0, and record 2 uses zones 2, 0, 1.
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 0) % this.m_sensorSettings.ColourZones.Count].R;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 0) % this.m_sensorSettings.ColourZones.Count].G;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 0) % this.m_sensorSettings.ColourZones.Count].B;
					            
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 1) % this.m_sensorSettings.ColourZones.Count].R;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 1) % this.m_sensorSettings.ColourZones.Count].G;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 1) % this.m_sensorSettings.ColourZones.Count].B;
					            
                                profileData[index++] = (byte) m_sensorSettings.LedEffect.Brightness;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 2) % this.m_sensorSettings.ColourZones.Count].R;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 2) % this.m_sensorSettings.ColourZones.Count].G;
					            profileData[index++] = m_sensorSettings.ColourZones[(i + 2) % this.m_sensorSettings.ColourZones.Count].B;
					            
                                index += 28;
						    }
						    break;
				}
			}
        }

        private void UpdateProfileDataForRotax(byte[] profileData, int index)
        {
            // The cast keeps the angle's low 8 bits, which GetCurrentRotax reads back as a signed
            // value.
            profileData[index] = (byte)m_sensorSettings.SensorData.Rotax.Angle;
        }

        /// <summary>
        /// Writes each assigned feature's function code into the first byte of its button's record.
        /// DpiCycling also writes the precision-aim Y and X, in hundreds, into the next two bytes.
        /// m_featureMappingButtons lists ThumbWheelLeft before ThumbWheelRight, so the assignment
        /// index does not follow the enum order. An assignment above 10 throws.
        /// </summary>
        private List<ButtonId> UpdateProfileDataForFeatureMapping(byte[] profileData, int index) {

            // Function codes written into the first byte of the chosen button's record.
            var functionCodes = new Dictionary<Id, byte>
                                  {
                                    {Id.Profile , 0x0B},
                                    {Id.MouseLock , 0x0A},
                                    {Id.ScrollForwards , 0x09},
                                    {Id.DpiCycling , 0x10}
                                  };

            var assignedFeatureMappingButtonIds = new List<ButtonId>();

            // Each feature either marks the record of its assigned button or, when unassigned,
            // sets the first byte of its default button's record to 0xFF. For example, MouseLock
            // assigned 7 picks ThumbWheelLeft, which sits at position 10 in m_buttonIdMap, so 0x0A
            // goes to 0x50 + 50 = 0x82.
            foreach (Id featureId in functionCodes.Keys) {
                int i = index;
                byte featureAssignment = m_sensorSettings.FeatureMap.GetFeatureAssignment(featureId);
                if (featureAssignment != FeatureMap.UNASSIGNED) {
                    // Every ButtonId occurs once in m_buttonIdMap, so at most one record matches;
                    // i tracks that record's offset from the given index.
                    foreach (ButtonId buttonId in m_buttonIdMap) {
                        if (buttonId == m_featureMappingButtons[featureAssignment]) {
                            profileData[i] = functionCodes[featureId];
                            if (featureId == Id.DpiCycling) {
                                profileData[i + 1] = Convert.ToByte(m_sensorSettings.PrecisionAim.Value.YAxis / 100);
                                profileData[i + 2] = Convert.ToByte(m_sensorSettings.PrecisionAim.Value.XAxis / 100);
                            }
                            assignedFeatureMappingButtonIds.Add(buttonId);
                        }
                        i += BUTTON_LENGTH;
                    }
                }else {
                    // An unassigned feature sets the first byte of its default button's record to
                    // 0xFF; Profile has no default button. The record lies at the button's
                    // position in m_buttonIdMap.
                    ButtonId buttonId = new Dictionary<Id, ButtonId> {
                                                                           {Id.Profile , ButtonId.UnSelected},
                                                                           {Id.MouseLock , ButtonId.DpiDownButton},
                                                                           {Id.ScrollForwards , ButtonId.DpiUpButton},
                                                                           {Id.DpiCycling , ButtonId.PrecisionAimButton},
                                                                       }[featureId];  
                    if(buttonId != ButtonId.UnSelected){
                        // getButtonAddr counts from INDEX_BUTTON rather than from the index
                        // argument. For MouseLock's default DpiDownButton, at position 8, that
                        // gives 0x50 + 40 = 0x78.
                        int buttonIndex = getButtonAddr(Array.IndexOf(m_buttonIdMap, buttonId));
                        profileData[buttonIndex] = 0xFF;   
                    }
                }
            }
            return assignedFeatureMappingButtonIds;
        }

        /// <summary>
        /// Takes a position in m_buttonIdMap: position 5 gives 0x50 + 25 = 0x69.
        /// </summary>
        private int getButtonAddr(int buttonPosition){
            return (INDEX_BUTTON + (buttonPosition * BUTTON_LENGTH));
        }

        /// <summary>
        /// Copies each button's default 5-byte record into place in m_buttonIdMap order; the
        /// Undefined positions 0 and 5 are skipped but still advance the offset. Every
        /// non-Undefined button in the map needs an entry here, or the lookup throws
        /// KeyNotFoundException. The defaults for PrecisionAimButton, DpiUpButton and DpiDownButton
        /// start with 0x10, 0x09 and 0x0A, the DpiCycling, ScrollForwards and MouseLock codes.
        /// These are the same buttons that feature mapping sets to 0xFF when those features are
        /// unassigned.
        /// </summary>
        private void ResetProfileDataForButton(byte[] profileData, int index){
            var dataByteDictionary = new Dictionary<ButtonId, byte[]> {
				{ ButtonId.RightMouseButton, new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00 } },
				{ ButtonId.ScrollWheelClick, new byte[] { 0x01, 0x04, 0x00, 0x00, 0x00 } },
				{ ButtonId.Back, new byte[] { 0x01, 0x08, 0x00, 0x00, 0x00 } },
				{ ButtonId.Forwards, new byte[] { 0x01, 0x10, 0x00, 0x00, 0x00 } },

                { ButtonId.PrecisionAimButton, new byte[] { 0x10, 0x04 , 0x04, 0x00, 0x00 } },
                { ButtonId.DpiUpButton, new byte[] { 0x09, 0x00 , 0x00, 0x00, 0x00 } },
                { ButtonId.DpiDownButton, new byte[] { 0x0a, 0x00 , 0x00, 0x00, 0x00 } },
                { ButtonId.ThumbWheelLeft, new byte[] { 0x08, 0x00 , 0x00, 0x00, 0x00 } },
                { ButtonId.ThumbWheelRight, new byte[] { 0x07, 0x00 , 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelForwards, new byte[] { 0x00, 0x00 , 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelBack, new byte[] { 0x00, 0x01 , 0x00, 0x00, 0x00 } }
			};

            foreach (var buttonId in m_buttonIdMap) {
                if (buttonId != ButtonId.Undefined) {
                    Array.Copy(dataByteDictionary[buttonId], 0, profileData, index, BUTTON_LENGTH);
                }
                index += BUTTON_LENGTH;
            }
            
        }

        /// <summary>
        /// Buttons that carry both a programmed command and a feature mapping lost the command in
        /// the block, so the command is removed from that button's control through
        /// ProfileOperations.
        /// </summary>
        private void UpdateProgrammingPage(List<ButtonId> assignedProgrammingButtonIds, List<ButtonId> assignedFeatureMappingButtonIds) {
            foreach (var buttonId in assignedProgrammingButtonIds.Intersect(assignedFeatureMappingButtonIds)) {
                ProfileOperations.RemoveCommandFromControl(ControlAssignments[(int)buttonId].Id, (uint)ControlAssignments[(int)buttonId].Band);
            }
        }

        /// <summary>
        /// Buttons that carry both a programmed command and a feature mapping lost the mapping to
        /// the command, so the feature mapped to that button is unassigned.
        /// </summary>
        private void UpdateProfileSettingPage(List<ButtonId> assignedProgrammingButtonIds, List<ButtonId> assignedFeatureMappingButtonIds) {
            foreach (var buttonId in assignedProgrammingButtonIds.Intersect(assignedFeatureMappingButtonIds))
            {
                // Checks every Id value, not only the four written to the block, and unassigns any
                // feature mapped to the conflicting button.
                foreach (Id featureId in Enum.GetValues(typeof(Id))) {
                    byte featureAssignment = m_sensorSettings.FeatureMap.GetFeatureAssignment(featureId);
                    if ((featureAssignment != FeatureMap.UNASSIGNED) && (m_featureMappingButtons[featureAssignment] == buttonId)) {
                        m_sensorSettings.FeatureMap.SetFeatureAssignment(featureId, FeatureMap.UNASSIGNED);
                    }
                }
            }
        }

        /// <summary>
        /// Returns FUNCTIONCODE_INVALID when the section is unassigned, when no command matches, or
        /// when the first matching command's OnPress block is empty. Returns FUNCTIONCODE_KEYBOARD
        /// when the block fits a 5-byte record, and FUNCTIONCODE_MACRO otherwise. Only the first
        /// matching command is examined.
        /// </summary>
        private byte GetProgrammedButtonFunctionCode(ButtonId buttonId, Profile storedProfile) {
            byte functionCode = FUNCTIONCODE_INVALID;

            ProgrammableSection programmableSection = storedProfile.ProgrammableSections[(byte)buttonId];
            if (programmableSection.IsAssigned) {
                foreach (Command command in storedProfile.Commands) {
                    if (programmableSection.Assignment.Equals(command.Id)) {
                        ActionBlock actionBlock = command.GetActionBlock(ActionBlock.Type.OnPress);
                        if (actionBlock == null || actionBlock.Count == 0 || actionBlock.Children.Count == 0) {
                            break;
                        }
                        else {
                            // Keyboard needs only key actions, at most 4 distinct modifiers and 3
                            // distinct keys, no delays, and no more than two actions per counted
                            // usage. Pressing 0xE0 and 0x06 and releasing both gives 4 actions
                            // over 2 usages; 2 × 2 ≥ 4, so the button is keyboard, and one delay
                            // would make it a macro. Press and release of 0x04 and 0x70 gives
                            // keyCount 1 but 4 actions; 2 < 4, so the button is a macro.
                            var groupedActions = actionBlock.Children.GroupBy(a => a.Usage).Select(g => g.First()).ToList();
                            int keyEndPointCount = groupedActions.Count(a => a.EndPoint == Action.EndPointType.Key);
                            int timeouts = actionBlock.Children.Count(a => a.Timeout != 0);

                            if (keyEndPointCount == groupedActions.Count) {
                                int modifierCount = groupedActions.Count(a => (a.Usage >= 0xE0) && (a.Usage <= 0xE7));
                                int keyCount = groupedActions.Count(a => (a.Usage >= 0x04) && (a.Usage <= 0x6E));

                                if (modifierCount <= 4 &&
                                    keyCount <= 3 &&
                                    timeouts == 0 &&
                                    ((modifierCount + keyCount) * 2 >= actionBlock.Children.Count)) {
                                    functionCode = FUNCTIONCODE_KEYBOARD;
                                    break;
                                }
                                else {
                                    functionCode = FUNCTIONCODE_MACRO;
                                    break;
                                }
                            }
                            else {
                                functionCode = FUNCTIONCODE_MACRO;
                                break;
                            }
                        }
                    }
                }
            }

            return functionCode;
        }
    }
}
