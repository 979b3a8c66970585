/*
 * Checks that sensor settings are written to every slot and read back, that calibration is
 * reported through events, that a factory reset clears both the mouse and the settings, and that
 * saved settings are picked up by new SensorSettings objects.
 */
using System.IO;
using System.Linq;
using Pr0fileEditorForms;
using RAT6P.Pages.Programming.PMW3389;
using Saitek.Devices.Settings;
using Xunit;

namespace Rat6P.Tests {
    public class SensorTests : MouseFixture {
        [Fact]
        public void TheLiftHeightIsWrittenToEverySlot() {
            Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Height_2_5mm;

            // The default image holds 0x01 at byte 3, the 2.0 mm height. 2.5 mm must become 0x02
            // in all four slots, with one reload per slot.
            Rat.SetLiftHeight();

            for (byte profileSlot = 0; profileSlot < 4; profileSlot++) {
                Assert.Equal(0x02, Mouse.GetImage(profileSlot)[3]);
            }
            Assert.Equal(4, Mouse.Reloads);
            Assert.Equal(LiftHeight.Distance.Height_2_5mm, Rat.GetCurrentLiftHeight());
        }

        [Fact]
        public void TheRotaxIsWrittenToEverySlotAndReadSigned() {
            Settings.SensorData.Rotax.Angle = -10;

            // -10 is stored as the byte 256 - 10 = 246 = 0xF6 and must come back signed.
            Rat.SetRotax();

            for (byte profileSlot = 0; profileSlot < 4; profileSlot++) {
                Assert.Equal(0xF6, Mouse.GetImage(profileSlot)[7]);
            }
            Assert.Equal(-10, Rat.GetCurrentRotax());
        }

        [Fact]
        public void CalibrationReportsItsProgress() {
            string events = string.Empty;
            Rat.CalibrateStarted += (sender, e) => events += "started ";
            Rat.CalibrateSucceeded += (sender, e) => events += "succeeded ";
            Rat.CalibrateFailed += (sender, e) => events += "failed";

            Assert.True(Rat.StartCalibrate());
            Mouse.SendInput(0x03, 0xAB, 0x02);

            Assert.Equal("started succeeded failed", events);
        }

        [Fact]
        public void AFactoryResetClearsTheMouseAndTheSettings() {
            // The defaults are taken before anything changes, so they can be compared with the
            // mouse after the reset.
            byte[] defaultImage = Mouse.GetImage(0);
            byte[] erasedName = Mouse.GetNameBlock(0);
            Rat.SetProfileName(1, "Sniper");
            Settings.SensorData.Rotax.Angle = 5;
            Rat.SetRotax();
            bool reported = false;
            Rat.FactoryReset += (sender, e) => reported = true;

            Rat.ResetToFactoryDefaults();

            for (byte profileSlot = 0; profileSlot < 4; profileSlot++) {
                Assert.Equal(defaultImage, Mouse.GetImage(profileSlot));
                Assert.Equal(erasedName, Mouse.GetNameBlock(profileSlot));
            }
            // The interface's cache must also show the defaults, and the rotax setting must return
            // to 0.
            Assert.Equal(defaultImage.Take(733), Rat.GetProfileData(2));
            Assert.Equal(0, Settings.SensorData.Rotax.Angle);
            Assert.True(reported);
            Assert.Equal(new[] { Localize.FactoryDefaultReset }, Messages);
        }

        [Fact]
        public void NewSettingsStartFromTheSavedOnesElseTheDefaults() {
            Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Height_3_0mm;
            // The save goes to the fixture's temporary file, so a new SensorSettings reads 3.0 mm
            // back. Once the file is deleted, it falls back to the 2.0 mm default.
            Settings.SaveProfileSettings();
            Assert.Equal(LiftHeight.Distance.Height_3_0mm, new SensorSettings().SensorData.LiftHeight.Value);

            File.Delete(SensorSettings.SettingsFile);
            Assert.Equal(LiftHeight.Distance.Height_2_0mm, new SensorSettings().SensorData.LiftHeight.Value);
        }
    }
}
