namespace Saitek.Devices {
    /// <summary>
    /// A HID device as the operating system lists it: its ids, interface, top-level collection
    /// column and the link name through which it is opened.
    /// </summary>
    public class Device {
        public int Vid { get; set; }

        public int Pid { get; set; }

        public int Interface { get; set; }

        public int InterfaceColumn { get; set; }

        public string LinkName { get; set; }
    }
}
