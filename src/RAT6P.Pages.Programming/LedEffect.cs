using System;

namespace RAT6P.Pages.Programming {
    /// <summary>
    /// The lighting effect shown on the colour zones.
    /// </summary>
    [Serializable]
    public class LedEffect {
        public enum EffectType {
            On,
            Pulsing,
            Wave,
            Marquee,
            Lightshow
        }

        public EffectType CurrentEffectType { get; set; }

        public int Brightness { get; set; }

        /// <summary>
        /// The effect's period in milliseconds.
        /// </summary>
        public int Speed { get; set; }
    }
}
