using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Saitek.Devices.FeatureMapping;
using Saitek.Devices.Sensors;
using Saitek.Devices.Sensors.PMW3389;
using Saitek.Devices.Settings;

namespace RAT6P.Pages.Programming.PMW3389 {
    /// <summary>
    /// The settings of the PMW3389 sensor, the lighting and the feature mapping, as the user last
    /// saved them.
    /// </summary>
    [Serializable]
    public class SensorSettings : ISensorSettings {
        /// <summary>
        /// Where SaveProfileSettings keeps the settings for the user.
        /// </summary>
        public static string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RAT6P", "SensorSettings.bin");

        /// <summary>
        /// Starts from the settings last saved, else from the defaults.
        /// </summary>
        public SensorSettings() {
            if (File.Exists(SettingsFile)) {
                using (var stream = File.OpenRead(SettingsFile)) {
                    var saved = (SensorSettings)new BinaryFormatter().Deserialize(stream);
                    this.SensorData = saved.SensorData;
                    this.ColourZones = saved.ColourZones;
                    this.LedEffect = saved.LedEffect;
                    this.FeatureMap = saved.FeatureMap;
                    this.PrecisionAim = saved.PrecisionAim;
                }
            }
            else {
                ResetToDefaults();
            }
        }

        public SensorData SensorData { get; private set; }

        public List<Color> ColourZones { get; private set; }

        public LedEffect LedEffect { get; private set; }

        public FeatureMap FeatureMap { get; private set; }

        public PrecisionAim PrecisionAim { get; private set; }

        /// <summary>
        /// The defaults agree with the device's default button records: DpiCycling on the
        /// precision aim button at 400 DPI, ScrollForwards on DPI up, MouseLock on DPI down.
        /// </summary>
        public void ResetToDefaults() {
            this.SensorData = new SensorData();
            this.SensorData.PollRate = new PollRate { Value = PollRate.Hz.Hz1000 };
            this.SensorData.AngleSnap = new AngleSnap { Value = false };
            this.SensorData.LiftHeight = new LiftHeight { Value = LiftHeight.Distance.Height_2_0mm };
            this.SensorData.Rotax = new Rotax { Angle = 0 };
            this.SensorData.DpiValues = new SortedDictionary<int, DpiValue>();
            this.SensorData.DpiValues.Add(0, new DpiValue(800, 800));
            this.SensorData.DpiValues.Add(1, new DpiValue(1600, 1600));
            this.SensorData.DpiValues.Add(2, new DpiValue(3200, 3200));
            this.SensorData.DpiValues.Add(3, new DpiValue(6400, 6400));

            this.ColourZones = new List<Color> { Color.Red, Color.Red, Color.Red };
            this.LedEffect = new LedEffect { CurrentEffectType = LedEffect.EffectType.On, Brightness = 100, Speed = 3000 };

            this.FeatureMap = new FeatureMap();
            this.FeatureMap.SetFeatureAssignment(Id.DpiCycling, 4);
            this.FeatureMap.SetFeatureAssignment(Id.ScrollForwards, 5);
            this.FeatureMap.SetFeatureAssignment(Id.MouseLock, 6);
            this.PrecisionAim = new PrecisionAim { Value = new DpiValue(400, 400) };
        }

        public void SaveProfileSettings() {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            using (var stream = File.Create(SettingsFile)) {
                new BinaryFormatter().Serialize(stream, this);
            }
        }

        /// <summary>
        /// The settings as three byte blocks: the sensor (poll rate, angle snap, lift height,
        /// angle, then each DPI level's Y and X in hundreds), the feature mapping (each feature's
        /// button, then the precision aim Y and X in hundreds) and the lighting (effect,
        /// brightness, speed little-endian, then R, G and B of each zone).
        /// </summary>
        public List<byte[]> ToFeatureBlock() {
            var sensorBlock = new List<byte> {
                (byte)this.SensorData.PollRate.Value,
                (byte)(this.SensorData.AngleSnap.Value ? 1 : 0),
                (byte)this.SensorData.LiftHeight.Value,
                (byte)this.SensorData.Rotax.Angle
            };
            foreach (DpiValue dpiValue in this.SensorData.DpiValues.Values) {
                sensorBlock.Add((byte)(dpiValue.YAxis / 100));
                sensorBlock.Add((byte)(dpiValue.XAxis / 100));
            }

            var featureBlock = new List<byte>();
            foreach (Id featureId in Enum.GetValues(typeof(Id))) {
                featureBlock.Add(this.FeatureMap.GetFeatureAssignment(featureId));
            }
            featureBlock.Add((byte)(this.PrecisionAim.Value.YAxis / 100));
            featureBlock.Add((byte)(this.PrecisionAim.Value.XAxis / 100));

            var lightingBlock = new List<byte> {
                (byte)this.LedEffect.CurrentEffectType,
                (byte)this.LedEffect.Brightness,
                (byte)(this.LedEffect.Speed & 0xFF),
                (byte)(this.LedEffect.Speed >> 8)
            };
            foreach (Color colour in this.ColourZones) {
                lightingBlock.Add(colour.R);
                lightingBlock.Add(colour.G);
                lightingBlock.Add(colour.B);
            }

            return new List<byte[]> { sensorBlock.ToArray(), featureBlock.ToArray(), lightingBlock.ToArray() };
        }
    }
}
