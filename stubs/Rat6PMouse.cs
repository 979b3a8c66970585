// Stand-in for the RAT6P mouse, which these machines do not have. It keeps four profile images,
// four name blocks, the selected slot, its firmware version and the macros by number, answers
// the feature reports of the profile protocol with checksums it computes itself, and sends input
// reports as its buttons and its calibration do. Plug it into HidLayer to connect it.
using System;
using System.Collections.Generic;
using System.Linq;
using Saitek.Devices;

namespace Stubs {
    public class Rat6PMouse : HidLayer.IHidDevice {
        public const int SLOT_COUNT = 4;

        public const int IMAGE_LENGTH = 736;

        public const int NAME_LENGTH = 47;

        private readonly byte[][] m_images = new byte[SLOT_COUNT][];

        private readonly byte[][] m_names = new byte[SLOT_COUNT][];

        /// <summary>
        /// The last answer of each report id, kept until the next one.
        /// </summary>
        private readonly Dictionary<byte, byte[]> m_answers = new Dictionary<byte, byte[]>();

        public Rat6PMouse(string linkName, byte firmwareVersion) {
            this.Device = new Device { Vid = 0x12CF, Pid = 0x0C04, Interface = 1, InterfaceColumn = 3, LinkName = linkName };
            this.FirmwareVersion = firmwareVersion;
            this.Macros = new Dictionary<byte, byte[]>();

            for (byte profileSlot = 0; profileSlot < SLOT_COUNT; profileSlot++) {
                Clear(profileSlot);
            }
        }

        public Device Device { get; private set; }

        public byte FirmwareVersion { get; private set; }

        public byte SelectedSlot { get; private set; }

        public Dictionary<byte, byte[]> Macros { get; private set; }

        /// <summary>
        /// How often the mouse was told to apply its stored data.
        /// </summary>
        public int Reloads { get; private set; }

        public byte[] GetImage(byte profileSlot) {
            return (byte[])m_images[profileSlot].Clone();
        }

        public byte[] GetNameBlock(byte profileSlot) {
            return (byte[])m_names[profileSlot].Clone();
        }

        /// <summary>
        /// Sends an input report, as the mouse's buttons do.
        /// </summary>
        public void SendInput(params byte[] data) {
            HidLayer.SendInput(this.Device.LinkName, data);
        }

        public int SetFeature(byte[] report) {
            if ((report[0] == 0x0C) && (report[1] == 0xC4)) {
                return Request(report);
            }
            if ((report[0] >= 0x04) && (report[0] <= 0x06) && (report[1] == 0x00)) {
                return Store(report[0], report[2], report[3], report.Skip(4).ToArray());
            }
            return 1;
        }

        public byte[] GetFeature(byte reportId) {
            byte[] answer;
            if (!m_answers.TryGetValue(reportId, out answer)) {
                answer = new byte[IMAGE_LENGTH + 4];
            }
            return answer;
        }

        private int Request(byte[] report) {
            byte profileSlot = (report.Length > 3) ? report[3] : (byte)0;
            bool slotCommand = (report[2] == 0x0C) || (report[2] == 0x07) || (report[2] == 0x17);

            if (slotCommand && (profileSlot >= SLOT_COUNT)) {
                return 1;
            }

            switch (report[2]) {
                case 0x0C:
                    if ((report.Length > 4) && (report[4] == 0x02)) {
                        Answer(0x06, Block(0x06, profileSlot, m_names[profileSlot]));
                    }
                    else {
                        Answer(0x05, Block(0x05, profileSlot, m_images[profileSlot]));
                    }
                    break;

                case 0x08:
                    Answer(0x0C, new byte[] { 0xB0, 0x55, 0xAA, this.FirmwareVersion });
                    break;

                case 0x16:
                    Answer(0x0C, new byte[] { 0xB0, 0xC6, this.SelectedSlot });
                    break;

                case 0x07:
                    this.SelectedSlot = profileSlot;
                    break;

                case 0x00:
                    this.Reloads++;
                    break;

                case 0x06:
                    if (report[3] != 0x07) {
                        return 1;
                    }
                    SendInput(0x03, 0xAB, 0x00);
                    SendInput(0x03, 0xAB, 0x01);
                    break;

                case 0x17:
                    Clear(profileSlot);
                    Answer(0x0C, new byte[] { 0xB0, profileSlot });
                    break;

                default:
                    return 1;
            }
            return 0;
        }

        private int Store(byte reportId, byte number, byte checkSum, byte[] data) {
            if (reportId == 0x04) {
                this.Macros[number] = data;
            }
            else if (number >= SLOT_COUNT) {
                return 1;
            }
            else {
                byte[] target = (reportId == 0x05) ? m_images[number] : m_names[number];
                Array.Copy(data, target, Math.Min(data.Length, target.Length));
            }

            Answer(0x0C, new byte[] { 0xB0, reportId, number, checkSum, CheckSum(data) });
            return 0;
        }

        /// <summary>
        /// A cleared slot has the default image and an erased name block.
        /// </summary>
        private void Clear(byte profileSlot) {
            byte[] image = new byte[IMAGE_LENGTH];
            image[0x00] = 0x01; // 1000 Hz
            image[0x03] = 0x01; // lift height 2.0 mm
            for (int level = 0; level < 4; level++) {
                // 800, 1600, 3200 and 6400 DPI, Y then X, in hundreds
                image[0x12 + (level * 2)] = (byte)(8 << level);
                image[0x13 + (level * 2)] = (byte)(8 << level);
            }
            m_images[profileSlot] = image;
            m_names[profileSlot] = Enumerable.Repeat((byte)0xFF, NAME_LENGTH).ToArray();
        }

        private void Answer(byte reportId, byte[] answer) {
            if (answer.Length < 5) {
                Array.Resize(ref answer, 5);
            }
            m_answers[reportId] = answer;
        }

        private static byte[] Block(byte reportId, byte profileSlot, byte[] data) {
            return new byte[] { reportId, 0xB0, profileSlot, CheckSum(data) }.Concat(data).ToArray();
        }

        /// <summary>
        /// The byte that makes the data sum to zero modulo 256.
        /// </summary>
        private static byte CheckSum(byte[] data) {
            int sum = data.Sum(b => (int)b);
            return (byte)(0x100 - (sum & 0xFF));
        }
    }
}
