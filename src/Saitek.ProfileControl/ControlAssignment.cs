using SaiNode.Schema.SD.Authoring;
using SaiNode.Schema.SD.Directional;
using SaiNode.Schema.SD.PersistRole;

namespace Saitek.ProfileControl {
    /// <summary>
    /// A control of the device as the editor knows it: its usage id, its band and, for a
    /// directional control, the direction.
    /// </summary>
    public class ControlAssignment {
        public ControlAssignment(uint id, UIElementDescriptor band, EnumRoleType role)
          : this(id, band, role, default(AxisDirection)) {
        }

        public ControlAssignment(uint id, UIElementDescriptor band, EnumRoleType role, AxisDirection direction) {
            this.Id = id;
            this.Band = band;
            this.Role = role;
            this.Direction = direction;
        }

        public uint Id { get; private set; }

        public UIElementDescriptor Band { get; private set; }

        public EnumRoleType Role { get; private set; }

        public AxisDirection Direction { get; private set; }

        public bool IsSameControl(ControlAssignment other) {
            return (this.Id == other.Id) && (this.Band == other.Band) && (this.Role == other.Role) && (this.Direction == other.Direction);
        }
    }
}
