/*
 * The direction of a directional control; a non-directional control gets Left, the default.
 */
namespace SaiNode.Schema.SD.Directional {
    public enum AxisDirection {
        Left,
        Right
    }
}
