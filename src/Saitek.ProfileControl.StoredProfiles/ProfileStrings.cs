using System;
using System.Text;

namespace Saitek.ProfileControl.StoredProfiles {
    /// <summary>
    /// Text in stored profiles is UTF-16LE.
    /// </summary>
    public static class ProfileStrings {
        /// <summary>
        /// Writes as many characters of text as fit from index to the end of bytes.
        /// </summary>
        public static void SetString(byte[] bytes, int index, string text) {
            byte[] textBytes = Encoding.Unicode.GetBytes(text);

            Array.Copy(textBytes, 0, bytes, index, Math.Min(textBytes.Length, (bytes.Length - index) & ~1));
        }

        /// <summary>
        /// Reads from index up to a 0x0000 character or the end of bytes.
        /// </summary>
        public static string GetString(byte[] bytes, int index) {
            int end = index;

            while ((end + 1 < bytes.Length) && ((bytes[end] != 0) || (bytes[end + 1] != 0))) {
                end += 2;
            }

            return Encoding.Unicode.GetString(bytes, index, end - index);
        }
    }
}
