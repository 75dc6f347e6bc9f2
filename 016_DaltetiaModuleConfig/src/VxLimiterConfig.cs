/*
 * Holds limiter settings as XML attributes: a mode flag, three thresholds, two overshoots and a
 * frequency, each paired with an int hidden level. OutputChannelAffiliation links each property to
 * a Daltetia.Data type whose name differs from the property's, such as ThresholdAsc and
 * LimitThreshold1, or VxFrequency and LimitSplitFrequency. Renaming a property changes the XML
 * attribute name but not that link. Clone copies all fourteen properties.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay("Threshold: {Threshold}  ThresholdHi: {ThresholdHi}dBr  V  Overshoot: {Overshoot}dB  OvershootHi: {OvershootHi}dB  VxFrequency: {VxFrequency}Hz")]
    public sealed class VxLimiterConfig : ICloneable
    {
        #region Constants

        /// <summary>
        /// A new instance does not take these defaults; Threshold and ThresholdAsc start at 0
        /// unless set.
        /// </summary>
        public const double DefaultThresholdVolts = 201;
        public const double DefaultThresholdAsc = 20;
        #endregion Constants


        #region Properties

        /// <summary>
        /// This flag is a bool, while its hidden level, like every other hidden level here, is an
        /// int.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitTwinMode))]
        public bool IsVxMode { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideExcursionMode))]
        public int IsVxModeHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThresholdVolts))]
        public double Threshold { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThresholdVolts))]
        public int IsThresholdHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThreshold1))]
        public double ThresholdAsc { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThreshold))]
        public int IsThresholdAscHidden { get; set; }

        /// <summary>
        /// Overshoot and OvershootHi map to the headroom types 1 and 2, matching the pairing of
        /// ThresholdAsc and ThresholdHi with thresholds 1 and 2.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHeadroom1))]
        public double Overshoot { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideHeadroom1))]
        public int IsOvershootHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHeadroom2))]
        public double OvershootHi { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideHeadroom2))]
        public int IsOvershootHiHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitThreshold2))]
        public double ThresholdHi { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideThreshold2))]
        public int IsThresholdHiHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitSplitFrequency))]
        public double VxFrequency { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(LimitHideSplitFrequency))]
        public int IsVxFrequencyHidden { get; set; }
        #endregion Properties


        #region Methods

        /// <summary>
        /// Every property is a value type, so copying each one gives a fully independent copy.
        /// </summary>
        public object Clone()
        {
            return new VxLimiterConfig
            {
                IsVxModeHidden = IsVxModeHidden,
                IsOvershootHidden = IsOvershootHidden,
                IsOvershootHiHidden = IsOvershootHiHidden,
                IsThresholdHidden = IsThresholdHidden,
                IsThresholdAscHidden = IsThresholdAscHidden,
                IsThresholdHiHidden = IsThresholdHiHidden,
                IsVxFrequencyHidden = IsVxFrequencyHidden,
                IsVxMode = IsVxMode,
                Overshoot = Overshoot,
                OvershootHi = OvershootHi,
                Threshold = Threshold,
                ThresholdAsc = ThresholdAsc,
                ThresholdHi = ThresholdHi,
                VxFrequency = VxFrequency
            };
        }

        #endregion
    }

}
