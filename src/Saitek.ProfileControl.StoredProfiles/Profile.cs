using System.Collections.Generic;

namespace Saitek.ProfileControl.StoredProfiles {
    /// <summary>
    /// A profile as it is stored: its name, its commands, and one programmable section for each
    /// control of the device, indexed as the device numbers its controls.
    /// </summary>
    public class Profile {
        public Profile(string name, int programmableSectionCount) {
            this.Name = name;
            this.Commands = new List<Command>();
            this.ProgrammableSections = new ProgrammableSection[programmableSectionCount];

            for (int i = 0; i < programmableSectionCount; i++) {
                this.ProgrammableSections[i] = new ProgrammableSection();
            }
        }

        public string Name { get; set; }

        public List<Command> Commands { get; private set; }

        public ProgrammableSection[] ProgrammableSections { get; private set; }
    }
}
