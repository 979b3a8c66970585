using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Pr0fileEditorForms;
using RAT6P;
using RAT6P.Pages.Programming;
using Saitek.Devices.FeatureMapping;
using Saitek.ProfileControl;
using Saitek.ProfileControl.StoredProfiles;
using Saitek.ProfileEditorControl;
using Xunit;

using Action = Saitek.ProfileControl.StoredProfiles.Action;
using ButtonId = RAT6P.Rat6PInterface.ButtonId;

namespace Rat6P.Tests {
    public class SendProfileTests : MouseFixture {
        /// <summary>
        /// Usages on the HID keyboard page 0x07: left Control, then the keys A, B and C.
        /// </summary>
        private const byte CTRL = 0xE0, A = 0x04, B = 0x05, C = 0x06;

        private readonly ProfileDoc m_doc = new ProfileDoc("Sniper");

        public SendProfileTests() {
            // OpenProfile is static, so each test points it at its own document.
            ProfileOperations.OpenProfile = m_doc;
        }

        /// <summary>
        /// A command whose OnPress block presses each key in turn, or releases it when it is held.
        /// </summary>
        private Command Assign(ButtonId buttonId, string name, params byte[] usages) {
            // Each usage toggles: its first appearance presses the key and its next one releases
            // it. CTRL, C, C, CTRL gives press Ctrl, press C, release C, release Ctrl; A, A, A, A
            // gives press, release, press, release.
            var command = new Command(name);
            var block = new ActionBlock(ActionBlock.Type.OnPress);
            var held = new HashSet<byte>();
            foreach (byte usage in usages) {
                bool pressed = !held.Remove(usage);
                if (pressed) {
                    held.Add(usage);
                }
                block.Children.Add(new Action { EndPoint = Action.EndPointType.Key, Page = 0x07, Usage = usage, Value = pressed ? 1 : 0 });
            }
            command.ActionBlocks.Add(block);
            m_doc.AssignCommand(Rat.ControlAssignments[(int)buttonId], command);
            return command;
        }

        private byte[] Record(byte profileSlot, ButtonId buttonId) {
            // The array gives each button's record position, from 0 to 12. IndexOf returns the
            // first match, so Undefined is 0. Records start at 0x50 and are 5 bytes each; Back at
            // position 3 reads bytes 0x5F to 0x63.
            int position = Array.IndexOf(new[] { ButtonId.Undefined, ButtonId.RightMouseButton, ButtonId.ScrollWheelClick, ButtonId.Back, ButtonId.Forwards, ButtonId.Undefined, ButtonId.PrecisionAimButton, ButtonId.DpiUpButton, ButtonId.DpiDownButton, ButtonId.ThumbWheelRight, ButtonId.ThumbWheelLeft, ButtonId.ScrollWheelBack, ButtonId.ScrollWheelForwards }, buttonId);
            return Mouse.GetImage(profileSlot).Skip(0x50 + (position * 5)).Take(5).ToArray();
        }

        [Fact]
        public void AProfileIsSentToTheMouse() {
            Assign(ButtonId.Back, "Copy", CTRL, C, C, CTRL);
            Assign(ButtonId.Forwards, "AA", A, A, A, A);

            // Slot 1 is chosen so the macro numbers below show their slot part.
            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 1);

            Assert.Equal(new[] { Localize.ProfileApplied }, Messages);
            Assert.Equal("Sniper", Rat.GetProfileName(1));
            // The key chord fits one keyboard record of type 0x02. The double tap needs a macro: a
            // record of type 0x06 and one macro, numbered by position plus 13 per slot (Forwards 4
            // + 13 for slot 1 = 17).
            Assert.Equal(new byte[] { 0x02, 0x01, C, 0x00, 0x00 }, Record(1, ButtonId.Back));
            Assert.Equal(0x06, Record(1, ButtonId.Forwards)[0]);
            Assert.Equal(new byte[] { 4 + 13 }, Mouse.Macros.Keys);
            Assert.Equal(1, Mouse.Reloads);
        }

        [Fact]
        public void ACommandIsAKeyboardRecordUnlessItNeedsAMacro() {
            Assign(ButtonId.Back, "Copy", CTRL, C, C, CTRL);
            Assign(ButtonId.RightMouseButton, "Twice", A, A, A, A);
            Assign(ButtonId.Forwards, "Wait", B, B).GetActionBlock(ActionBlock.Type.OnPress).Children[1].Timeout = 300;

            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 2);

            Assert.Equal(new byte[] { 0x02, 0x01, C, 0x00, 0x00 }, Record(2, ButtonId.Back));
            Assert.Equal(new byte[] { 0x06, 0x02, 0x00, 0x00, 0x00 }, Record(2, ButtonId.RightMouseButton));
            Assert.Equal(0x06, Record(2, ButtonId.Forwards)[0]);
            // In slot 2, RightMouseButton and Forwards get 1 + 26 = 27 and 4 + 26 = 30. A timeout
            // forces a macro just as a repeated key does.
            Assert.Equal(new byte[] { 1 + 26, 4 + 26 }, Mouse.Macros.Keys.OrderBy(n => n));

            var nameBytes = new byte[50];
            ProfileStrings.SetString(nameBytes, 0, "Twice");
            var header = new byte[] { 0x05, 0x00, 0x03, 0x04, 0x00, 10 };
            // A macro is a 6-byte header, a 50-byte name, then one byte per key event. A release
            // is the usage with 0x80 set.
            Assert.Equal(header.Concat(nameBytes).Concat(new byte[] { A, A | 0x80, A, A | 0x80 }), Mouse.Macros[1 + 26]);
            // Skip(56) passes the header and name. The timeout on the release appears between the
            // two key bytes as 0x01 followed by 300 low byte first (0x012C gives 0x2C, 0x01).
            Assert.Equal(new byte[] { B, 0x01, 0x2C, 0x01, B | 0x80 }, Mouse.Macros[4 + 26].Skip(56));
        }

        [Fact]
        public void EachScrollWheelDirectionGetsItsOwnCommand() {
            Assign(ButtonId.ScrollWheelForwards, "Up", A, A);
            Assign(ButtonId.ScrollWheelBack, "Down", B, B);

            // The two directions of the one wheel must keep separate keyboard records.
            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 0);

            Assert.Equal(new byte[] { 0x02, 0x00, A, 0x00, 0x00 }, Record(0, ButtonId.ScrollWheelForwards));
            Assert.Equal(new byte[] { 0x02, 0x00, B, 0x00, 0x00 }, Record(0, ButtonId.ScrollWheelBack));
        }

        [Fact]
        public void WithButtonForTwoTheFeatureMappingWinsAButton() {
            // With ButtonFor set to 2, the feature mapping takes DpiUpButton. It writes a 0x09
            // record, removes the command from the document, and maps ScrollForwards to 5.
            Rat.ButtonFor = 2;
            Assign(ButtonId.DpiUpButton, "Copy", CTRL, C, C, CTRL);

            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 0);

            Assert.Equal(0x09, Record(0, ButtonId.DpiUpButton)[0]);
            Assert.Equal(Guid.Empty, m_doc.GetAssignedCommand(Rat.ControlAssignments[(int)ButtonId.DpiUpButton]));
            Assert.Equal(5, Settings.FeatureMap.GetFeatureAssignment(Id.ScrollForwards));
        }

        [Fact]
        public void OtherwiseTheCommandWinsAButton() {
            Command command = Assign(ButtonId.DpiUpButton, "Copy", CTRL, C, C, CTRL);

            // With ButtonFor left unset, the command keeps the button and ScrollForwards stays
            // unmapped at 0xFF.
            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 0);

            Assert.Equal(new byte[] { 0x02, 0x01, C, 0x00, 0x00 }, Record(0, ButtonId.DpiUpButton));
            Assert.Equal(command.Id, m_doc.GetAssignedCommand(Rat.ControlAssignments[(int)ButtonId.DpiUpButton]));
            Assert.Equal(0xFF, Settings.FeatureMap.GetFeatureAssignment(Id.ScrollForwards));
        }

        [Fact]
        public void AnUnassignedFeatureClearsItsDefaultButtonsRecord() {
            // Unmapping these two features must put 0xFF at the start of the PrecisionAimButton
            // and DpiDownButton records. Forwards, tied to neither, keeps its 0x01 0x10 record.
            Settings.FeatureMap.SetFeatureAssignment(Id.DpiCycling, 0xFF);
            Settings.FeatureMap.SetFeatureAssignment(Id.MouseLock, 0xFF);

            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 0);

            Assert.Equal(new byte[] { 0xFF, 0x04, 0x04, 0x00, 0x00 }, Record(0, ButtonId.PrecisionAimButton));
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x00, 0x00, 0x00 }, Record(0, ButtonId.DpiDownButton));
            Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x00, 0x00 }, Record(0, ButtonId.Forwards));
        }

        [Fact]
        public void TheLightingIsWrittenForEachZone() {
            Settings.LedEffect.CurrentEffectType = LedEffect.EffectType.On;
            Settings.LedEffect.Brightness = 80;
            Settings.ColourZones[0] = Color.FromArgb(1, 2, 3);
            Settings.ColourZones[1] = Color.FromArgb(4, 5, 6);
            Settings.ColourZones[2] = Color.FromArgb(7, 8, 9);

            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 0);

            byte[] image = Mouse.GetImage(0);
            // Each zone takes 5 bytes, effect then brightness then red, green and blue, 191 bytes
            // apart. Zone 1 comes first at 0xA0, then zone 2, then zone 0.
            Assert.Equal(new byte[] { 0x01, 80, 4, 5, 6 }, image.Skip(0xA0).Take(5));
            Assert.Equal(new byte[] { 0x01, 80, 7, 8, 9 }, image.Skip(0xA0 + 191).Take(5));
            Assert.Equal(new byte[] { 0x01, 80, 1, 2, 3 }, image.Skip(0xA0 + 382).Take(5));
        }

        [Fact]
        public void NothingIsSentWhenTheMouseDoesNotTakeTheName() {
            Assign(ButtonId.Forwards, "AA", A, A, A, A);

            Rat.SendProfileToDevice(m_doc, Rat.ProfileDevice, 4);

            Assert.Equal(new[] { Localize.ProfileNameNotSet }, Messages);
            Assert.Empty(Mouse.Macros);
            Assert.Equal(0, Mouse.Reloads);
        }
    }
}
