/*
 * Stores one shelf equaliser point as XML attributes: an id, frequency, slope and gain, each of
 * the three values paired with an int hidden level. Clone copies all seven properties one by one.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("{Frequency}Hz (Hidden level (0 is shown):{IsFrequencyHidden}) {Slope}Q (Hidden level (0 is shown):{IsSlopeHidden}) {Gain}dB (Hidden level (0 is shown):{IsGainHidden}) [Id:{Id}]")]
    public sealed class ShelfEqPoint : ICloneable
    {
        #region Properties

        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public double Frequency { get; set; }

        [XmlAttribute]
        public double Slope { get; set; }

        [XmlAttribute]
        public double Gain { get; set; }

        [XmlAttribute]
        public int IsFrequencyHidden { get; set; }

        [XmlAttribute]
        public int IsSlopeHidden { get; set; }

        [XmlAttribute]
        public int IsGainHidden { get; set; }
        #endregion Properties


        #region Methods

        /// <summary>
        /// All seven properties are value types, so the copy shares no state with the source.
        /// </summary>
        public object Clone()
        {
            return new ShelfEqPoint
            {
                Id = Id,
                Frequency = Frequency,
                Slope = Slope,
                Gain = Gain,
                IsFrequencyHidden = IsFrequencyHidden,
                IsSlopeHidden = IsSlopeHidden,
                IsGainHidden = IsGainHidden
            };
        }

        #endregion
    }
}
