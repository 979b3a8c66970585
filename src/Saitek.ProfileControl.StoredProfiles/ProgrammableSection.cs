using System;

namespace Saitek.ProfileControl.StoredProfiles {
    /// <summary>
    /// One control's place in a stored profile: the Id of the command assigned to it, if any.
    /// </summary>
    public class ProgrammableSection {
        public Guid Assignment { get; set; }

        public bool IsAssigned {
            get {
                return this.Assignment != Guid.Empty;
            }
        }
    }
}
