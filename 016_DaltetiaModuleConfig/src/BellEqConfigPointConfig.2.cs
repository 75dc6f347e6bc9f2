/*
 * Describes one point of an equaliser curve: an index, a frequency, a width and a gain, per-field
 * hidden settings and an all-pass switch. All are XML attributes, and the debugger display shows
 * the values in Hz, Q and dB. Clone makes an independent copy.
 */
#nullable enable

using System.Xml.Serialization;
using System.Diagnostics;
using System;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("{Frequency}Hz {Width}Q {Gain}dB  [Index#:{Index}]")]
    public sealed class BellEqConfigPointConfig : ICloneable
    {
        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public double Frequency { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public double Gain { get; set; }

        /// <summary>
        /// The three hidden settings are ints rather than bools, and they are stored and copied as
        /// given.
        /// </summary>
        [XmlAttribute]
        public int IsFrequencyHidden { get; set; }

        [XmlAttribute]
        public int IsWidthHidden { get; set; }

        [XmlAttribute]
        public int IsGainHidden { get; set; }

        [XmlAttribute]
        public bool IsAllPassFilterOn { get; set; }

        public object Clone()
        {
            // All eight properties are value types and each is copied, so the clone shares no
            // state with the source.
            return new BellEqConfigPointConfig()
            {
                Index = Index,
                IsAllPassFilterOn = IsAllPassFilterOn,
                Frequency = Frequency,
                Width = Width,
                Gain = Gain,
                IsFrequencyHidden = IsFrequencyHidden,
                IsGainHidden = IsGainHidden,
                IsWidthHidden = IsWidthHidden,
            };
        }
    }
}
