/*
 * Holds a limiter's threshold, attack and release, each paired with an int hidden level,
 * serialized as XML attributes. Each property's OutputChannelAffiliation attribute links it to a
 * type in Daltetia.Data, so that attribute, not the property name, decides the link. Clone copies
 * all six properties.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("Threshold: {Threshold}V  Attack: {Attack}s  V  Release: {Release}X")]
    public sealed class TMaxLimiterConfig : ICloneable
    {
        #region Properties
        /// <summary>
        /// The XML attribute name is the property name, so renaming it changes the stored format.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThermalThreshold))]
        public double Threshold { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThermalThreshold))]
        public int IsThresholdHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThermalAttackTime))]

        public double Attack { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThermalAttack))]
        public int IsAttackHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThermalReleaseTime))]
        public double Release { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThermalRelease))]
        public int IsReleaseHidden { get; set; }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Copies all six value-type properties, so the result is independent of the source.
        /// </summary>
        public object Clone()
        {
            return new TMaxLimiterConfig
            {
                Threshold = Threshold,
                Attack = Attack,
                Release = Release,
                IsAttackHidden = IsAttackHidden,
                IsReleaseHidden = IsReleaseHidden,
                IsThresholdHidden = IsThresholdHidden
            };
        }

        #endregion
    }

}
