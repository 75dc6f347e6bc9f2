/*
 * Holds a limiter's threshold, frequency and minimum frequency, each paired with an int hidden
 * level and stored as XML attributes. OutputChannelAffiliation links each one to a Daltetia.Data
 * type. Clone copies all six properties.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("Threshold: {Threshold}V  Freq: {Frequency}Hz  V  MinFrequency: {MinFrequency}Hz")]
    public sealed class XMaxLimiterConfig : ICloneable
    {
        #region Properties

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitExcursionThreshold))]
        public double Threshold { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideExcursionThreshold))]
        public int IsThresholdHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitExcursionFrequency))]
        public double Frequency { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideExcursionFrequency))]
        public int IsFrequencyHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitExcursionMinFrequency))]
        public double MinFrequency { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideExcursionMinFrequency))]
        public int IsMinFrequencyHidden { get; set; }
        #endregion Properties


        #region Methods

        /// <summary>
        /// Copies all six value-type properties in a different order from their declarations, so a
        /// property added later must be added here by hand.
        /// </summary>
        public object Clone()
        {
            return new XMaxLimiterConfig
            {
                Threshold = Threshold,
                IsThresholdHidden = IsThresholdHidden,
                Frequency = Frequency,
                IsFrequencyHidden = IsFrequencyHidden,
                IsMinFrequencyHidden = IsMinFrequencyHidden,
                MinFrequency = MinFrequency
            };
        }

        #endregion
    }

}
