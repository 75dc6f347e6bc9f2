/*
 * Holds the input high-pass filter's frequency and shape as XML attributes, each with an integer
 * hidden level, and makes independent copies of them through Clone.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// The input's high-pass filter. Hidden levels are integers; 0 means shown.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Frequency}Hz Shape:{FilterShape}")]
    public sealed class InputHighPassEqPointConfig : ICloneable
    {
        /// <summary>
        /// Each setting is written as an XML attribute and tagged through InputChannelAffiliation
        /// with the parameter type it belongs to.
        /// </summary>
        [XmlAttribute]
        [InputChannelAffiliation(typeof(HpfFrequency))]
        public double Frequency { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(HpfHideFrequency))]
        public int IsFrequencyHidden { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(HpfShape))]
        public int FilterShape { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(HpfHideShape))]
        public int IsFilterShapeHidden { get; set; }

        public object Clone()
        {
            // All four members are value types, so this member-wise copy already shares nothing
            // with the original.
            return new InputHighPassEqPointConfig
            {
                Frequency = Frequency,
                IsFrequencyHidden = IsFrequencyHidden,
                FilterShape = FilterShape,
                IsFilterShapeHidden = IsFilterShapeHidden
            };
        }
    }
}
