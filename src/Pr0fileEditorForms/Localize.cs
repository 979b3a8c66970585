/*
 * Holds the editor's user-facing messages as constants: error texts for each failed read or write
 * to the mouse, and status texts shown after a profile is sent or the mouse is reset.
 */
namespace Pr0fileEditorForms {
    /// <summary>
    /// The editor's texts. {0} stands for the profile slot or macro number.
    /// </summary>
    public static class Localize {
        /// <summary>
        /// Each text is a const, so it is copied into callers at build time, and a changed text
        /// takes effect only once those callers are rebuilt.
        /// </summary>
        public const string ProfileDataReadingException = "The profile data could not be read from the mouse.";

        /// <summary>
        /// Takes one format argument, the slot number, through string.Format.
        /// </summary>
        public const string ProfileDataSlotWritingException = "The profile data could not be written to slot {0}.";

        /// <summary>
        /// Unlike the Exception texts, this one also tells the user that the profile was not sent.
        /// </summary>
        public const string ProfileDataNotGet = "The profile data could not be read, so the profile was not sent.";

        public const string ProfileNameNotRetrieveException = "The name of profile {0} could not be read from the mouse.";

        public const string ProfileNameNotSetException = "The profile name could not be written to the mouse.";

        public const string ProfileNameNotSet = "The mouse did not take the profile name, so the profile was not sent.";

        public const string FirmwareVersionNotRetrieveException = "The firmware version could not be read from the mouse.";

        public const string SelectedProfileNotRetrieveException = "The selected profile could not be read from the mouse.";

        public const string SelectedProfileNotSetException = "The profile could not be selected on the mouse.";

        public const string DataNotReloadException = "The mouse could not be told to apply its stored data.";

        public const string MacroDataNotSetException = "Macro {0} could not be written to the mouse.";

        public const string CalibrationNotStartException = "Calibration could not be started.";

        public const string ProfileClearingException = "The profile could not be cleared.";

        public const string ProfileApplied = "The profile has been sent to the mouse.";

        public const string ProfileNotApplied = "The mouse did not take the profile.";

        /// <summary>
        /// Tells a profile that was stored but not applied apart from ProfileNotApplied, where the
        /// mouse did not take it.
        /// </summary>
        public const string ProfileNotReloaded = "The profile was stored, but the mouse did not apply it.";

        public const string FactoryDefaultReset = "The mouse has been reset to its factory defaults.";
    }
}
