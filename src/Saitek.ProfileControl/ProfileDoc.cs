using System;
using System.Collections.Generic;
using Saitek.ProfileControl.StoredProfiles;

namespace Saitek.ProfileControl {
    /// <summary>
    /// The profile that the editor has open: its name and commands, and which command is
    /// assigned to which control.
    /// </summary>
    public class ProfileDoc {
        private readonly List<KeyValuePair<ControlAssignment, Guid>> m_assignments = new List<KeyValuePair<ControlAssignment, Guid>>();

        public ProfileDoc(string name) {
            this.CurrentProfile = new Profile(name, 0);
        }

        public Profile CurrentProfile { get; private set; }

        /// <summary>
        /// Assigns the command to the control in place of the one it had, and adds the command to
        /// the profile's commands.
        /// </summary>
        public void AssignCommand(ControlAssignment control, Command command) {
            if (!this.CurrentProfile.Commands.Contains(command)) {
                this.CurrentProfile.Commands.Add(command);
            }

            m_assignments.RemoveAll(a => a.Key.IsSameControl(control));
            m_assignments.Add(new KeyValuePair<ControlAssignment, Guid>(control, command.Id));
        }

        /// <summary>
        /// Returns the Id of the command assigned to the control, or Guid.Empty.
        /// </summary>
        public Guid GetAssignedCommand(ControlAssignment control) {
            KeyValuePair<ControlAssignment, Guid> assignment = m_assignments.Find(a => a.Key.IsSameControl(control));

            return assignment.Value;
        }

        /// <summary>
        /// Takes the command off every control with that usage id and band.
        /// </summary>
        public void RemoveCommandFromControl(uint id, uint band) {
            m_assignments.RemoveAll(a => (a.Key.Id == id) && ((uint)a.Key.Band == band));
        }
    }
}
