using System;
using System.Linq;
using Xunit;

namespace Rat6P.Tests {
    public class ProfileSlotTests : MouseFixture {
        [Fact]
        public void TheSelectedSlotIsReadBackAndFollowsTheProfileButton() {
            Assert.True(Rat.SetSelectedProfile(2));
            byte profileSlot;
            Assert.True(Rat.GetSelectedProfile(out profileSlot));
            Assert.Equal(2, profileSlot);
            Assert.Equal(2, Rat.SelectedProfile);

            // Slot 1 gets a marker byte. The profile button report that follows must make the
            // interface select slot 1 on the mouse and serve that slot's data as current.
            byte[] profileData = Rat.GetProfileData(1);
            profileData[7] = 0x2A;
            Rat.SetProfileData(1, profileData);
            Mouse.SendInput(0x03, 0xA2, 0x01);

            Assert.Equal(1, Mouse.SelectedSlot);
            Assert.Equal(0x2A, Rat.GetCurrentProfileData()[7]);
        }

        [Fact]
        public void NamesAreWrittenAndReadBack() {
            Assert.True(Rat.SetProfileName(0, "Sniper"));
            Assert.True(Rat.SetProfileName(1, "A name far longer than the name block"));

            Assert.Equal("Sniper", Rat.GetProfileName(0));
            // The name is cut to its first 23 characters, trailing space included.
            Assert.Equal("A name far longer than ", Rat.GetProfileName(1));
            // Slot 2 still has its erased all-0xFF name block, which reads as an empty name.
            Assert.Equal(string.Empty, Rat.GetProfileName(2));
        }

        [Fact]
        public void OnlyAProperNameGivesAProfileId() {
            Rat.SetProfileName(0, "Sniper");
            // The name "Read ERROR", like a slot with no name, must give Guid.Empty.
            Rat.SetProfileName(1, "Read ERROR");

            Assert.NotEqual(Guid.Empty, Rat.GetProfileId(0));
            Assert.Equal(Guid.Empty, Rat.GetProfileId(1));
            Assert.Equal(Guid.Empty, Rat.GetProfileId(2));
        }

        [Fact]
        public void ImagesAreCachedAndWrittenThrough() {
            byte[] profileData = Rat.GetProfileData(0);
            profileData[0x40] = 0x99;
            // GetProfileData hands out a copy, so changing the returned array leaves the cached
            // image alone.
            Assert.Equal(0, Rat.GetProfileData(0)[0x40]);

            Assert.True(Rat.SetProfileData(0, profileData));
            Assert.True(Rat.ReloadData());
            Assert.Equal(profileData, Mouse.GetImage(0).Take(733));
            Assert.Equal(1, Mouse.Reloads);

            // Once unplugged, only the cache can answer, so it must hold what was written.
            Stubs.HidLayer.Unplug(LINK);
            Assert.Equal(profileData, Rat.GetProfileData(0));
        }

        [Fact]
        public void WritingASlotThatIsNotCachedCachesIt() {
            // After the reset, slot 0 is expected not to be cached. The data therefore comes from
            // the mouse, and only the write can cache it.
            Rat.ResetToFactoryDefaults();
            byte[] profileData = Mouse.GetImage(0).Take(733).ToArray();
            profileData[0x40] = 0x99;

            Assert.True(Rat.SetProfileData(0, profileData));
            Stubs.HidLayer.Unplug(LINK);
            Assert.Equal(profileData, Rat.GetProfileData(0));
        }

        [Fact]
        public void MacrosAreStoredUnderTheirNumber() {
            byte[] macroData = { 0x05, 0x00, 0x03, 0x02, 0x00, 0x00, 0x04, 0x84 };

            Assert.True(Rat.SetMacroData(30, macroData));
            Assert.Equal(macroData, Mouse.Macros[30]);
        }
    }
}
