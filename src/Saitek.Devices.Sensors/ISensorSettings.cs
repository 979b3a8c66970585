namespace Saitek.Devices.Sensors {
    /// <summary>
    /// The settings of one sensor, as the device interface hands them to the editor.
    /// </summary>
    public interface ISensorSettings {
    }
}
