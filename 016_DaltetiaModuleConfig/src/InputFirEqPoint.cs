/*
 * One input EQ point with a frequency, a gain and an enable switch. Each is paired with an integer
 * hidden level, which the debugger display describes as 0 meaning shown.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;

	[Serializable]
	[DebuggerDisplay("{Frequency}Hz (Hidden level (0 is shown):{IsFrequencyHidden}) {Gain}dB (Hidden level (0 is shown):{IsGainHidden}) Enabled:{IsEnabled} (Hidden level (0 is shown):{IsEnabledHidden})")]
	public sealed class InputFirEqPoint : ICloneable {
		[XmlAttribute]
		public double Frequency { get; set; }

		[XmlAttribute]
		public int IsFrequencyHidden { get; set; }

		[XmlAttribute]
		public double Gain { get; set; }

		[XmlAttribute]
		public int IsGainHidden { get; set; }

		[XmlAttribute]
		public bool IsEnabled { get; set; }

		[XmlAttribute]
		public int IsEnabledHidden { get; set; }

		/// <summary>
		/// All six properties are value types, so the copy is independent. The assignment order
		/// differs from the declaration order but changes nothing.
		/// </summary>
		public object Clone() {
			return new InputFirEqPoint {
				Frequency = Frequency,
				IsGainHidden = IsGainHidden,
				IsFrequencyHidden = IsFrequencyHidden,
				Gain = Gain,
				IsEnabled = IsEnabled,
				IsEnabledHidden = IsEnabledHidden
			};
		}
	}
}
