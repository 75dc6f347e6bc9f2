/*
 * Describes one output channel: number, bridge flag, name, delay, gain, polarity, mute, amplifier
 * gain, OEM gain and delay, and nested EQ and crossover settings. No property carries an XML
 * attribute, so the XmlSerializer writes each one as a child element. Clone builds a deep copy
 * through the nested Clone methods.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{Name,nq}, {Gain,nq}dB, {Delay,nq}ms Polarity:{Polarity,nq} Muted:{IsMuted,nq}")]
	public sealed class OemExternalOutputDspConfig : ICloneable
	{
		public int ChannelNo { get; set; }
		public bool IsBridgedHidden { get; set; }
		public bool IsBridged { get; set; }
		public string Name { get; set; }
		public double Delay { get; set; }
		public bool IsDelayHidden { get; set; }
		public double Gain { get; set; }
		public bool IsGainHidden { get; set; }
		public bool Polarity { get; set; }
		public bool IsPolarityHidden { get; set; }
		public bool IsMuted { get; set; }
		public double AmpGain { get; set; }
		public double OemGain { get; set; }
		public double OemDelay { get; set; }
		public OemExternalOutputDspEqConfig Eq { get; set; }
		public OemExternalOutputDspXOverConfig XOver { get; set; }

		public object Clone()
		{
			// Copies all sixteen properties. Eq and XOver must be non-null because their Clone
			// methods are called, and those copies go on down through the EQ lists and the
			// crossover's filters and limiters.
			return new OemExternalOutputDspConfig
			{
				Gain = Gain,
				ChannelNo = ChannelNo,
				IsGainHidden = IsGainHidden,
				AmpGain = AmpGain,
				Delay = Delay,
				IsDelayHidden = IsDelayHidden,
				IsMuted = IsMuted,
				IsPolarityHidden = IsPolarityHidden,
				Name = Name,
				Polarity = Polarity,
				IsBridged = IsBridged,
				IsBridgedHidden = IsBridgedHidden,
				OemDelay = OemDelay,
				OemGain = OemGain,
				Eq = (OemExternalOutputDspEqConfig)Eq.Clone(),
				XOver = (OemExternalOutputDspXOverConfig)XOver.Clone(),
			};
		}
	}
}
