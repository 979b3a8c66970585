using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RAT6P;
using RAT6P.Pages.Programming.PMW3389;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rat6P.Tests {
    /// <summary>
    /// A new Rat6PInterface with the stand-in mouse plugged in. The texts of the message boxes
    /// that the interface shows are kept in Messages, and each box is closed.
    /// </summary>
    public abstract class MouseFixture : IDisposable {
        public const string LINK = @"\\?\hid#vid_12cf&pid_0c04&mi_01&col03";

        protected readonly List<string> Messages = new List<string>();

        protected readonly Rat6PMouse Mouse = new Rat6PMouse(LINK, 0x17);

        protected readonly Rat6PInterface Rat;

        protected MouseFixture() {
            // A file unique to each test keeps one test's saved settings from reaching the next;
            // Dispose deletes it.
            SensorSettings.SettingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            Application.Idle += Event_Idle;
            // The interface must exist before Plug, because it learns of the mouse only from
            // DeviceAdded.
            Rat = new Rat6PInterface();
            HidLayer.Plug(Mouse);
        }

        protected SensorSettings Settings {
            get {
                return (SensorSettings)Rat.GetSensorSettings();
            }
        }

        public void Dispose() {
            Rat.Dispose();
            HidLayer.Unplug(LINK);
            Application.Idle -= Event_Idle;
            File.Delete(SensorSettings.SettingsFile);
        }

        private void Event_Idle(object sender, EventArgs e) {
            // Closing a form changes OpenForms, so the list is copied first. Single throws unless
            // each box has exactly one Label.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
                Messages.Add(form.Controls.OfType<Label>().Single().Text);
                form.Close();
            }
        }
    }
}
