using System;
using System.Collections.Generic;

namespace Saitek.Devices.FeatureMapping {
    /// <summary>
    /// Which button each feature is mapped to, as an index into the device's list of mappable
    /// buttons; 0xFF when the feature is unassigned.
    /// </summary>
    [Serializable]
    public class FeatureMap {
        public const byte UNASSIGNED = 0xFF;

        private readonly Dictionary<Id, byte> m_assignments = new Dictionary<Id, byte>();

        public byte GetFeatureAssignment(Id featureId) {
            byte assignment;

            if (!m_assignments.TryGetValue(featureId, out assignment)) {
                assignment = UNASSIGNED;
            }

            return assignment;
        }

        public void SetFeatureAssignment(Id featureId, byte assignment) {
            m_assignments[featureId] = assignment;
        }
    }
}
