/*
 * The sensors an interface can report; LM78 is the only member.
 */
namespace Saitek.Devices.Sensors {
    public enum SupportedSensors {
        LM78
    }
}
