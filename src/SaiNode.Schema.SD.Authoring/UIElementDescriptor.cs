/*
 * The band a control belongs to, with a uint underlying type so that it can be compared with a
 * uint band id.
 */
namespace SaiNode.Schema.SD.Authoring {
    public enum UIElementDescriptor : uint {
        GameControllerButtonBand
    }
}
