/*
 * Holds one preset input channel's settings for XML serialisation. Each scalar is written as an
 * attribute and tagged through InputChannelAffiliation with the data type it maps to, while Eq
 * carries the channel's EQ points. Clone gives an independent copy.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// The input channel of a preset. Hidden levels are integers; 0 means shown.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} {Gain}dB {Delay}ms Muted:{IsMuted} Polarity:{Polarity}")]
    public sealed class InputDspConfig : ICloneable
    {
        [XmlAttribute]
        [InputChannelAffiliation(typeof(BandInfoPath))]
        public string Name { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputDelayTime))]
        public double Delay { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputHideDelay))]
        public int IsDelayHidden { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputGain))]
        public double Gain { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputHideGain))]
        public int IsGainHidden { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputPolarity))]
        public bool Polarity { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputHidePolarity))]
        public int IsPolarityHidden { get; set; }

        [XmlAttribute]
        [InputChannelAffiliation(typeof(InputMute))]
        public bool IsMuted { get; set; }

        /// <summary>
        /// With no XML attribute marker, XmlSerializer writes Eq as a child element rather than as
        /// an attribute.
        /// </summary>
        public InputDspEqConfig Eq { get; set; }

        /// <summary>
        /// Eq is cloned too, so it must be set.
        /// </summary>
        public object Clone()
        {
            // The scalars and the string are copied by assignment, which already keeps the copy
            // separate because they are value types or immutable. Only Eq needs its own Clone, and
            // a null Eq throws NullReferenceException here.
            return new InputDspConfig
            {
                Name = Name,
                Delay = Delay,
                IsDelayHidden = IsDelayHidden,
                Gain = Gain,
                IsGainHidden = IsGainHidden,
                Polarity = Polarity,
                IsPolarityHidden = IsPolarityHidden,
                IsMuted = IsMuted,
                Eq = (InputDspEqConfig)Eq.Clone()
            };
        }
    }
}
