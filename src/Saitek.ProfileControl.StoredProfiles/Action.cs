namespace Saitek.ProfileControl.StoredProfiles {
    /// <summary>
    /// One step of a command: a HID usage on a page with its value (0x01 pressed), after a delay
    /// of Timeout milliseconds.
    /// </summary>
    public class Action {
        public enum EndPointType {
            Key,
            Modifier,
            DPI
        }

        public EndPointType EndPoint { get; set; }

        public int Page { get; set; }

        public int Usage { get; set; }

        public int Value { get; set; }

        public int Timeout { get; set; }
    }
}
