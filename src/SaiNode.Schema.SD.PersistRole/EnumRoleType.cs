/*
 * Whether a control acts as a range control or a directional control.
 */
namespace SaiNode.Schema.SD.PersistRole {
    public enum EnumRoleType {
        Range,
        Directional
    }
}
