/*
 * Stores one gain value as an XML attribute and tags it with the AmpGain output entity.
 * SetDefaults puts it at 32, and Clone copies that single value.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;

	using Daltetia.Data;

	[Serializable]
	[DebuggerDisplay("AmpGain: {AmpGain}")]
	public sealed class AscAmpGainConfig : ICloneable {
		[XmlAttribute]
		[OutputChannelAffiliation(typeof(AmpGain))]
		public double AmpGain { get; set; }

		public void SetDefaults() {
			AmpGain = 32;
		}

		public object Clone() {
			return new AscAmpGainConfig {
				AmpGain = AmpGain
			};
		}
	}
}
