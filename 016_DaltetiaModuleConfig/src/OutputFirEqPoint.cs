/*
 * One output FIR slot that holds raw tap bytes or a file name. It also holds an index, a latency,
 * a length, a hidden level and an enable flag, all written as XML attributes.
 */
namespace Daltetia.ModuleConfig {
	using System;
	using System.Diagnostics;
	using System.Xml.Serialization;

	[Serializable]
	[DebuggerDisplay("Index:{Index}, FileName:{FileName}, Latency:{Latency}, Hidden:{IsFirHidden}, Latency:{Latency}, Length:{Length})")]
	public sealed class OutputFirEqPoint : ICloneable {
		[XmlAttribute]
		public int Index { get; set; }

		[XmlAttribute]
		public Byte[] Taps { get; set; }

		[XmlAttribute]
		public string FileName { get; set; }

		[XmlAttribute]
		public int IsFirHidden { get; set; }

		[XmlAttribute]
		public int Latency { get; set; }

		[XmlAttribute]
		public int Length { get; set; }

		[XmlAttribute]
		public bool IsEnabled { get; set; }

		public object Clone() {
			// With null taps and a blank file name, the clone becomes an empty, disabled point
			// with Index 0 and drops the other values. Otherwise every value is copied, and the
			// Taps array is shared rather than duplicated.
			if ( (Taps == null) && String.IsNullOrWhiteSpace(FileName) ) {
				return new OutputFirEqPoint {
					FileName = "",
					Taps = null,
					IsEnabled = false,
					IsFirHidden = 0,
					Latency = 0,
					Length = 0
				};
			}
			else
				return new OutputFirEqPoint {
					Index = Index,
					Taps = Taps,
					FileName = FileName,
					IsEnabled = IsEnabled,
					IsFirHidden = IsFirHidden,
					Latency = Latency,
					Length = Length
				};
		}
	}
}
