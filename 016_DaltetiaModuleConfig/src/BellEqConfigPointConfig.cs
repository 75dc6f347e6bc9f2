/*
 * One EQ point that holds a frequency in Hz, a width as Q and a gain in dB, as the debugger
 * display shows them. It also holds an index, an all-pass switch and three integer hidden values,
 * all written as XML attributes.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;
	using static Daltetia.ModuleConfig.Properties.Resources;

	[Serializable]
	[DebuggerDisplay("{Frequency}Hz {Width}Q {Gain}dB  [Index#:{Index}]")]
	public sealed class BellEqConfigPointConfig : ICloneable {
		[XmlAttribute]
		public int Index { get; set; }

		[XmlAttribute]
		public double Frequency { get; set; }

		[XmlAttribute]
		public double Width { get; set; }

		[XmlAttribute]
		public double Gain { get; set; }

		[XmlAttribute]
		public Int32 IsFrequencyHidden { get; set; }

		[XmlAttribute]
		public Int32 IsWidthHidden { get; set; }

		[XmlAttribute]
		public Int32 IsGainHidden { get; set; }

		[XmlAttribute]
		public bool IsAllPassFilterOn { get; set; }

		/// <summary>
		/// Every property is a value type, so this member-by-member copy leaves the clone fully
		/// independent of the original.
		/// </summary>
		public object Clone() {
			return new BellEqConfigPointConfig {
				Index = Index,
				IsAllPassFilterOn = IsAllPassFilterOn,
				Frequency = Frequency,
				Width = Width,
				Gain = Gain,
				IsFrequencyHidden = IsFrequencyHidden,
				IsGainHidden = IsGainHidden,
				IsWidthHidden = IsWidthHidden
			};
		}
	}
}
