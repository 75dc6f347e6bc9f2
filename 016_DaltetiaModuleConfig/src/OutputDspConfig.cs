/*
 * Carries one output channel's scalar settings as XML attributes, and its EQ and crossover as
 * child objects that XmlSerializer writes as elements. Clone copies the scalars directly and
 * clones both child objects, so a cloned channel can be edited without touching the source preset.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// One output channel of a preset. Hidden levels are integers; 0 means shown.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name,nq}, {Gain,nq}dB, {Delay,nq}ms Polarity:{Polarity,nq} Muted:{IsMuted,nq}")]
    public sealed class OutputDspConfig : ICloneable
    {
        /// <summary>
        /// ChannelNo, IsBridged and IsBridgedHidden carry no affiliation attribute, unlike the
        /// settings that follow.
        /// </summary>
        [XmlAttribute]
        public int ChannelNo { get; set; }

        [XmlAttribute]
        public bool IsBridged { get; set; }

        [XmlAttribute]
        public int IsBridgedHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(InfoBandName))]
        public string Name { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputDelayTime))]
        public double Delay { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputHideDelay))]
        public int IsDelayHidden { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputGain))]
        public double Gain { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputHideGain))]
        public int IsGainHidden { get; set; }

        /// <summary>
        /// Polarity is a bool, so only two states can be stored, and its hidden level is kept in a
        /// separate int.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputPolarity))]
        public bool Polarity { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputHidePolarity))]
        public int IsPolarityHidden { get; set; }

        /// <summary>
        /// IsMuted, the OEM values and ComponentNameIndex have no hidden-level companion.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputMute))]
        public bool IsMuted { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputOemGain))]
        public double OemGain { get; set; }

        [XmlAttribute]
        [OutputChannelAffiliation(typeof(OutputOemDelay))]
        public double OemDelay { get; set; }

        /// <summary>
        /// Stored as an int index rather than as text; the band's own text is in Name.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(InfoComponentNumber))]
        public int ComponentNameIndex { get; set; }

        public OutputDspEqConfig Eq { get; set; }

        public OutputDspXOverConfig XOver { get; set; }

        /// <summary>
        /// Eq and XOver are cloned too, so both must be set.
        /// </summary>
        public object Clone()
        {
            // Strings are immutable, so copying Name shares nothing that can change. Eq and XOver
            // are dereferenced without ?., so if either is null, Clone throws
            // NullReferenceException. OutputDspXOverConfig instead tolerates null parts.
            return new OutputDspConfig
            {
                ChannelNo = ChannelNo,
                IsBridged = IsBridged,
                IsBridgedHidden = IsBridgedHidden,
                Name = Name,
                Delay = Delay,
                IsDelayHidden = IsDelayHidden,
                Gain = Gain,
                IsGainHidden = IsGainHidden,
                Polarity = Polarity,
                IsPolarityHidden = IsPolarityHidden,
                IsMuted = IsMuted,
                OemGain = OemGain,
                OemDelay = OemDelay,
                ComponentNameIndex = ComponentNameIndex,
                Eq = (OutputDspEqConfig)Eq.Clone(),
                XOver = (OutputDspXOverConfig)XOver.Clone()
            };
        }
    }
}
