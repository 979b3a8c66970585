using Saitek.ProfileControl;

namespace Saitek.ProfileEditorControl {
    /// <summary>
    /// Edits the profile that the editor has open.
    /// </summary>
    public static class ProfileOperations {
        public static ProfileDoc OpenProfile { get; set; }

        public static void RemoveCommandFromControl(uint id, uint band) {
            if (OpenProfile != null) {
                OpenProfile.RemoveCommandFromControl(id, band);
            }
        }
    }
}
