using System;

namespace Saitek.Devices.Settings {
    [Serializable]
    public class LiftHeight {
        /// <summary>
        /// The values are the bytes that the profile image stores for each height.
        /// </summary>
        public enum Distance : byte {
            Height_1_5mm = 0x00,
            Height_2_0mm = 0x01,
            Height_2_5mm = 0x02,
            Height_3_0mm = 0x03
        }

        public Distance Value { get; set; }

        /// <summary>
        /// Reads the height that UpdateProfileDataForLiftOffHeight wrote at index.
        /// </summary>
        public static Distance Deserialize(byte[] data, int index) {
            return (Distance)data[index];
        }
    }
}
