/*
 * Holds one amplifier gain value, stored as an XML attribute, with SetDefaults to reset it and
 * Clone to copy it.
 */
#nullable enable

using System;
using Daltetia.Data;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig
{
    [Serializable]
    [DebuggerDisplay($"{nameof(AmpGain)}: {{{nameof(AmpGain)}}}")]
    public sealed class AscAmpGainConfig
        : ICloneable
    {
        /// <summary>
        /// The affiliation attribute ties this property to the AmpGain type, and its constructor
        /// throws unless that type can be assigned to EntityBase.
        /// </summary>
        [XmlAttribute]
        [OutputChannelAffiliation(typeof(AmpGain))]
        public double AmpGain { get; set; }

        public void SetDefaults()
        {
            // SetDefaults resets only this value, to 32.
            AmpGain = 32d;
        }

        public object Clone()
        {
            return new AscAmpGainConfig()
            {
                AmpGain = AmpGain,
            };
        }
    }
}
