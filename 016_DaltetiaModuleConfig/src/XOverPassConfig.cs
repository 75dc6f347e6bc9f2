/*
 * Holds one filter pass as a frequency and an int filter shape, each with an int hidden level,
 * stored as XML attributes. The OutputChannelAffiliation attributes link each property to an Lpf
 * type in Daltetia.Data. Clone copies all four properties.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("Frequency: {Frequency,nq}Hz  Frequency Hidden level (0 is shown):{IsFrequencyHidden,nq}  Filter shape: {FilterShape,nq}")]
    public sealed class XOverPassConfig : ICloneable
    {
        #region Properties

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LpfFrequency))]
        public double Frequency { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LpfHideFrequency))]
        public int IsFrequencyHidden { get; set; }

        /// <summary>
        /// Stored as a plain int; this type neither checks nor names the allowed values.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LpfShape))]
        public int FilterShape { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LpfHideShape))]
        public int IsFilterShapeHidden { get; set; }
        #endregion Properties


        #region Methods

        public object Clone()
        {
            return new XOverPassConfig
            {
                FilterShape = FilterShape,
                Frequency = Frequency,
                IsFilterShapeHidden = IsFilterShapeHidden,
                IsFrequencyHidden = IsFrequencyHidden
            };
        }

        #endregion
    }
}
