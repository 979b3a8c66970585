/*
 * Runs Rat6PInterface through its main jobs against a mouse object plugged into HidLayer: reading
 * the firmware, selecting and naming slot 2, sending a profile with two commands to that slot,
 * setting lift height and rotation, calibrating and resetting to factory defaults. KeyCommand
 * turns a list of keyboard usages into one OnPress block, pressing each usage and releasing it
 * when it appears again. The mouse is plugged only after Instance is read, because RatProInterface
 * subscribes to HidLayer.DeviceAdded in its constructor and sets ProfileDevice only from that
 * event.
 */
using System;
using System.Collections.Generic;
using RAT6P;
using RAT6P.Pages.Programming.PMW3389;
using Saitek.Devices.Settings;
using Saitek.ProfileControl;
using Saitek.ProfileControl.StoredProfiles;
using Stubs;

using Action = Saitek.ProfileControl.StoredProfiles.Action;

namespace Example {
    /// <summary>
    /// Connects the interface to the stand-in mouse and runs each job once.
    /// </summary>
    public static class Program {
        public static void Main() {
            Rat6PInterface rat = Rat6PInterface.Instance;
            var mouse = new Rat6PMouse(@"\\?\hid#vid_12cf&pid_0c04&mi_01&col03", 0x17);
            HidLayer.Plug(mouse);

            Console.WriteLine("Firmware version: 0x{0:X2}", rat.GetFirmwareVersion());
            rat.SetSelectedProfile(2);
            Console.WriteLine("Selected slot: {0}", rat.SelectedProfile);
            rat.SetProfileName(2, "Example");
            Console.WriteLine("Name of slot 2: {0}", rat.GetProfileName(2));

            // Ctrl+C on Back becomes a keyboard record; two taps of A on Forwards, a macro.
            var doc = new ProfileDoc("Example");
            doc.AssignCommand(rat.ControlAssignments[(int)Rat6PInterface.ButtonId.Back], KeyCommand("Copy", 0xE0, 0x06, 0x06, 0xE0));
            doc.AssignCommand(rat.ControlAssignments[(int)Rat6PInterface.ButtonId.Forwards], KeyCommand("AA", 0x04, 0x04, 0x04, 0x04));
            rat.SendProfileToDevice(doc, rat.ProfileDevice, 2);
            Console.WriteLine("Macros on the mouse: {0}", string.Join(", ", mouse.Macros.Keys));
            // Prints the five bytes of slot 2's image that start at offset 0x50 + 3 * 5 = 0x5F.
            Console.WriteLine("Back's record in slot 2: {0}", BitConverter.ToString(mouse.GetImage(2), 0x50 + (3 * 5), 5));

            var settings = (SensorSettings)rat.GetSensorSettings();
            settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Height_3_0mm;
            rat.SetLiftHeight();
            Console.WriteLine("Lift height: {0}", rat.GetCurrentLiftHeight());
            settings.SensorData.Rotax.Angle = -10;
            rat.SetRotax();
            Console.WriteLine("Rotax: {0}", rat.GetCurrentRotax());

            // The handlers are attached before StartCalibrate so that they receive any events
            // raised while it runs.
            rat.CalibrateStarted += (sender, e) => Console.WriteLine("Calibration started");
            rat.CalibrateSucceeded += (sender, e) => Console.WriteLine("Calibration succeeded");
            rat.StartCalibrate();

            rat.ResetToFactoryDefaults();
            Console.WriteLine("After the factory reset, name of slot 2: '{0}'", rat.GetProfileName(2));
            rat.Dispose();
        }

        /// <summary>
        /// A command whose OnPress block presses each key usage in turn, or releases it when it
        /// is held.
        /// </summary>
        private static Command KeyCommand(string name, params int[] usages) {
            var command = new Command(name);
            var block = new ActionBlock(ActionBlock.Type.OnPress);
            var held = new HashSet<int>();
            foreach (int usage in usages) {
                // Remove returns true only when the usage was already held, so its next appearance
                // releases it: "Copy" yields values 1, 1, 0, 0 and "AA" yields 1, 0, 1, 0.
                bool pressed = !held.Remove(usage);
                if (pressed) {
                    held.Add(usage);
                }
                // Page 0x07 is the HID keyboard usage page; Timeout stays 0, so there is no delay
                // between steps.
                block.Children.Add(new Action { EndPoint = Action.EndPointType.Key, Page = 0x07, Usage = usage, Value = pressed ? 1 : 0 });
            }
            command.ActionBlocks.Add(block);
            return command;
        }
    }
}
