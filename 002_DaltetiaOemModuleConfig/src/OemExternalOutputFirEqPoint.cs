/*
 * Holds one output FIR point: index, tap coefficients, name, hide flag, latency and length.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("Index:{Index}, FirName:{FirName}, Latency:{Latency}, Hidden:{IsFirHidden}, Latency:{Latency}, Length:{Length})")]
	public sealed class OemExternalOutputFirEqPoint : ICloneable
	{
		public int Index { get; set; }
		public double[] Taps { get; set; }
		public string FirName { get; set; }
		public bool IsFirHidden { get; set; }
		public int Latency { get; set; }
		public int Length { get; set; }

		public object Clone ()
		{
			// With no taps and a name that is null, empty or whitespace, a blank point comes back,
			// and Index is left at 0. Example: Index 3, Taps null and FirName " " give a clone
			// with Index 0 and FirName "".
			if (Taps == null && String.IsNullOrWhiteSpace (FirName))
			{
				return new OemExternalOutputFirEqPoint
				       	{
				       		FirName = "",
							Taps = null,
							IsFirHidden = false,
							Latency = 0,
							Length = 0
				       	};	
			}

			// Taps is an array reference, so the copy and the source share the same coefficient
			// array.
			return new OemExternalOutputFirEqPoint {Index = Index, Taps = Taps, FirName = FirName, IsFirHidden = IsFirHidden, Latency = Latency, Length = Length};
		}
	}
}
