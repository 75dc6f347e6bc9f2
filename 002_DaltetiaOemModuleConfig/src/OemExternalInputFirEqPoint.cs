/*
 * Holds the single FIR high-shelf setting of an input EQ: frequency, gain and an enable switch,
 * each with its own hide flag, all serialized as XML attributes.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
    [DebuggerDisplay("{Frequency}Hz (Hidden level (0 is shown):{IsFrequencyHidden}) {Gain}dB (Hidden level (0 is shown):{IsGainHidden}) Enabled:{IsEnabled} (Hidden level (0 is shown):{IsEnabledHidden})")]
	public sealed class OemExternalInputFirEqPoint : ICloneable
	{
		[XmlAttribute]
		public double Frequency { get; set; }
		[XmlAttribute]
		public bool IsFrequencyHidden { get; set; }
		[XmlAttribute]
		public double Gain { get; set; }
		[XmlAttribute]
		public bool IsGainHidden { get; set; }
		[XmlAttribute]
		public bool IsEnabled { get; set; }
		[XmlAttribute]
		public bool IsEnabledHidden { get; set; }

		/// <summary>
		/// Copies all six properties into a new instance. The order of the initializers has no
		/// effect, since these auto-property setters have no side effects.
		/// </summary>
		public object Clone()
		{
			return new OemExternalInputFirEqPoint
			       	{Frequency = Frequency, IsGainHidden = IsGainHidden, IsFrequencyHidden=IsFrequencyHidden,Gain=Gain,IsEnabled=IsEnabled,IsEnabledHidden=IsEnabledHidden};
		}
	}
}
