/*
 * Describes one input channel: name, delay, gain, polarity, mute, their hide flags, and its EQ.
 * Clone deep-copies the whole, including the nested EQ tree.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{Name} {Gain}dB {Delay}ms Muted:{IsMuted} Polarity:{Polarity}")]
	public sealed class OemExternalInputDspConfig : ICloneable
	{
		[XmlAttribute]
		public string Name { get; set; }
		[XmlAttribute]
		public double Delay { get; set; }
		[XmlAttribute]
		public bool IsDelayHidden { get; set; }
		[XmlAttribute]
		public double Gain { get; set; }
		[XmlAttribute]
		public bool IsGainHidden { get; set; }
		[XmlAttribute]
		public bool Polarity { get; set; }
		[XmlAttribute]
		public bool IsPolarityHidden { get; set; }
		[XmlAttribute]
		public bool IsMuted { get; set; }
		/// <summary>
		/// Eq has no XmlAttribute, so it is written as a child element rather than as an attribute.
		/// </summary>
		public OemExternalInputDspEqConfig Eq { get; set; }

		/// <summary>
		/// Eq must be non-null, since its Clone is called. Name is an immutable string, so sharing
		/// the reference cannot carry edits between copies.
		/// </summary>
		public object Clone()
		{
			return new OemExternalInputDspConfig { Name = Name, Delay = Delay, IsDelayHidden = IsDelayHidden, Gain = Gain, IsGainHidden = IsGainHidden, Polarity = Polarity, IsPolarityHidden = IsPolarityHidden, IsMuted = IsMuted, Eq = (OemExternalInputDspEqConfig)Eq.Clone() };
		}
	}
}
