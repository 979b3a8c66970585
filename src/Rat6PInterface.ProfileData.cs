/*
 * Reads and writes one slot's 733-byte profile block over feature reports, and a one-byte checksum
 * guards each transfer. Both directions send a request with SetFeature, then poll GetFeature for a
 * matching reply, sleeping between tries. A failure returns false, and any exception is caught and
 * shown in a message box.
 */
using System;
using System.Collections.Generic;
using Saitek.ProfileControl.StoredProfiles;

namespace RAT6P {
    public partial class Rat6PInterface {
        /// <summary>
        /// KEYBOARD and MACRO become the first byte of a programmed button record. INVALID is
        /// returned for a button with no usable programming.
        /// </summary>
        private const byte FUNCTIONCODE_MOUSE = 0x01;
        private const byte FUNCTIONCODE_KEYBOARD = 0x02;
        private const byte FUNCTIONCODE_MACRO = 0x06;
        private const byte FUNCTIONCODE_INVALID = 0xFF;

        /// <summary>
        /// Sums the bytes, wrapping modulo 256, then negates the sum so that the covered bytes plus
        /// the checksum add to zero. A sum of 0x30 gives 0xFF - 0x30 + 1 = 0xD0. A zero sum stays
        /// 0, since 0x100 would not fit in a byte.
        /// </summary>
        private static byte GetCheckSum(byte[] report, int index, int length) {
            byte checkSum = 0;

            for (int i = index; i < (index + length); i++) {
                checkSum += report[i];
            }

            if (checkSum != 0) {
                checkSum = Convert.ToByte(((0xFF - checkSum) + 1));
            }

            return checkSum;
        }

        private bool ReadProfileData(byte profileSlot, out byte[] profileData) {
            bool success = false;

            profileData = null;

            try {
                // Send the request
                if (this.ProfileDevice != null) {
                    byte[] reportByte = {
                                        0x0C, 0xC4, 0x0C, profileSlot
                                    };
                    if (this.ProfileDevice.SetFeature(reportByte, 100, 0) == 0) {
                        // Get the profile data
                        for (int i = 0; (i < 10) && !success; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x05);
                            // The reply must echo 0x05, 0xB0 and the slot, and byte 3 must equal a
                            // non-zero checksum of the 736 bytes after the header. Otherwise the
                            // loop sleeps 100 ms and retries, for at most 10 tries.
                            if ((data[0] == 0x05) &&
                                (data[1] == 0xB0) &&
                                (data[2] == profileSlot) &&
                                (data[3] == GetCheckSum(data, 4, 736)) &&
                                (data[3] != 0)
                            ) {
                                profileData = new byte[733];
                                // Only the first 733 of the checked bytes form the block.
                                Array.Copy(data, 4, profileData, 0, 733);
                                success = true;
                            }
                            else {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, Pr0fileEditorForms.Localize.ProfileDataReadingException);
            }
            
            return success;
        }

        private bool WriteProfileData(byte profileSlot, byte[] profileData) {
            bool success = false;
            
            try {
                // Send the request
                if (this.ProfileDevice != null) {
                    // The report is 0x05, 0x00, the slot, the payload checksum, then the payload.
                    var reportByte = new List<byte>();
                    reportByte.Add(0x05);
                    reportByte.Add(0x00);
                    reportByte.Add(profileSlot);
                    reportByte.Add(GetCheckSum(profileData, 0, profileData.Length));
                    reportByte.AddRange(profileData);

                    if (this.ProfileDevice.SetFeature(reportByte.ToArray(), 300, 0) == 0) {
                        // Polls feature 0x0C up to 5 times, 300 ms apart, for a reply of 0xB0,
                        // 0x05 and the slot in which bytes 3 and 4 are equal.
                        for (int i = 0; (i < 5) && !success; i++) {
                            byte[] data = this.ProfileDevice.GetFeature(0x0c);
                            if ((data[0] == 0xB0) &&
                                (data[1] == 0x05) &&
                                (data[2] == profileSlot) &&
                                (data[3] == data[4])
                            ) {
                                success = true;
                            }
                            else {
                                System.Threading.Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch {
                Saitek.Branding.Mainstream.MessageBox.Show(string.Empty, string.Format(Pr0fileEditorForms.Localize.ProfileDataSlotWritingException, profileSlot));
            }

            return success;
        }
    }
}
