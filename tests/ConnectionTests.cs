using System;
using System.Linq;
using Pr0fileEditorForms;
using RAT6P;
using Saitek.Devices;
using Stubs;
using Xunit;

namespace Rat6P.Tests {
    public class ConnectionTests : MouseFixture {
        [Fact]
        public void PluggingTheMouseInConnectsTheInterface() {
            Assert.NotNull(Rat.ProfileDevice);
            Assert.Equal(0x17, Rat.GetFirmwareVersion());

            // With the mouse unplugged, any HidLayer call would throw. Matching images here
            // therefore show that all four slots were read on connecting and kept, as 733 of the
            // 736 image bytes.
            HidLayer.Unplug(LINK);
            for (byte profileSlot = 0; profileSlot < 4; profileSlot++) {
                Assert.Equal(Mouse.GetImage(profileSlot).Take(733), Rat.GetProfileData(profileSlot));
            }
            Assert.Empty(Messages);
        }

        [Theory]
        [InlineData(0x12CF, 0x0398, 1, 3, true)]
        [InlineData(0x06A3, 0x0C04, 1, 3, false)]
        [InlineData(0x12CF, 0x0C05, 1, 3, false)]
        [InlineData(0x12CF, 0x0C04, 1, 2, false)]
        public void OnlyTheMousesProfileInterfaceIsValid(int vid, int pid, int usbInterface, int column, bool valid) {
            Assert.Equal(valid, Rat.IsDeviceValid(new Device { Vid = vid, Pid = pid, Interface = usbInterface, InterfaceColumn = column }));
        }

        [Fact]
        public void ARefusedDeviceIsLeftAlone() {
            // The keyboard has the column 2 that the theory above rejects. Both interfaces hear
            // its DeviceAdded, and neither may take it.
            using (var other = new Rat6PInterface()) {
                var keyboard = new Rat6PMouse("keyboard", 0x01);
                keyboard.Device.InterfaceColumn = 2;
                HidLayer.Plug(keyboard);
                HidLayer.Unplug("keyboard");

                Assert.Null(other.ProfileDevice);
                Assert.Equal(LINK, Rat.ProfileDevice.Device.LinkName);
            }
        }

        [Fact]
        public void AfterDisposeTheInterfaceNoLongerHearsTheMouse() {
            int started = 0;
            Rat.CalibrateStarted += (sender, e) => started++;
            Mouse.SendInput(0x03, 0xAB, 0x00);
            // Dispose must remove the input listener, or the second 0xAB 0x00 report would count
            // again.
            Rat.Dispose();
            Mouse.SendInput(0x03, 0xAB, 0x00);

            Assert.Equal(1, started);
        }

        [Fact]
        public void WithoutADeviceCallsFailQuietly() {
            // This interface is built after the mouse was plugged, so it never sees DeviceAdded.
            // Each call must return its fallback without a message box.
            using (var unconnected = new Rat6PInterface()) {
                byte profileSlot;
                Assert.False(unconnected.GetSelectedProfile(out profileSlot));
                Assert.Equal(0xFF, profileSlot);
                Assert.Equal(0xFF, unconnected.SelectedProfile);
                Assert.False(unconnected.SetSelectedProfile(1));
                Assert.Equal(0, unconnected.GetFirmwareVersion());
                Assert.Equal(string.Empty, unconnected.GetProfileName(0));
                Assert.Equal(Guid.Empty, unconnected.GetProfileId(0));
                Assert.False(unconnected.SetProfileName(0, "Name"));
                Assert.Null(unconnected.GetProfileData(0));
                Assert.False(unconnected.SetProfileData(0, new byte[733]));
                Assert.False(unconnected.SetMacroData(0, new byte[] { 0x01 }));
                Assert.False(unconnected.ReloadData());
                Assert.False(unconnected.StartCalibrate());
            }
            Assert.Empty(Messages);
        }

        [Fact]
        public void AMouseThatIsGoneIsReported() {
            HidLayer.Unplug(LINK);

            // Unlike having no device at all, a known device that fails is reported in one box.
            Assert.Equal(0, Rat.GetFirmwareVersion());
            Assert.Equal(new[] { Localize.FirmwareVersionNotRetrieveException }, Messages);
        }
    }
}
