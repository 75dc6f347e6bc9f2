/*
 * Stores a frequency, a gain and an enabled switch, each paired with an int hidden level that the
 * debugger display reads with 0 meaning shown. All six values are XML attributes, and Clone
 * produces an independent copy.
 */
#nullable enable
using System.Xml.Serialization;
using System.Diagnostics;
using System;

namespace Daltetia.ModuleConfig
{
    // Model
    [Serializable]
    [DebuggerDisplay("{Frequency}Hz (Hidden level (0 is shown):{IsFrequencyHidden}) {Gain}dB (Hidden level (0 is shown):{IsGainHidden}) Enabled:{IsEnabled} (Hidden level (0 is shown):{IsEnabledHidden})")]
    public sealed class InputFirEqPoint 
        : ICloneable
    {
        [XmlAttribute]
        public double Frequency { get; set; }

        /// <summary>
        /// Only the value 0 is tied to a meaning in this type, through the debugger display. Other
        /// levels are kept as they are given.
        /// </summary>
        [XmlAttribute]
        public int IsFrequencyHidden { get; set; }

        [XmlAttribute]
        public double Gain { get; set; }

        [XmlAttribute]
        public int IsGainHidden { get; set; }

        [XmlAttribute]
        public bool IsEnabled { get; set; }

        [XmlAttribute]
        public int IsEnabledHidden { get; set; }

        /// <summary>
        /// Creates clone of the current object
        /// </summary>
        /// <returns>Clone of the current object</returns>
        public object Clone()
        {
            // Each of the six properties is copied, and because all are value types the clone
            // shares nothing with the source.
            return new InputFirEqPoint
            {
                Frequency = Frequency,
                IsGainHidden = IsGainHidden,
                IsFrequencyHidden = IsFrequencyHidden,
                Gain = Gain,
                IsEnabled = IsEnabled,
                IsEnabledHidden = IsEnabledHidden,
            };

        }
    }
}
