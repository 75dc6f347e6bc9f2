/*
 * Holds one crossover filter: a frequency and an integer filter shape, each with a hide flag. They
 * are written as XML attributes and linked to Daltetia.Data entity types.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("Frequency: {Frequency,nq}Hz  Frequency Hidden level (0 is shown):{IsFrequencyHidden,nq}  Filter shape: {FilterShape,nq}")]
	public sealed class OemExternalXOverPassConfig : ICloneable
	{
		/// <summary>
		/// Attributes belong to the class, not to an instance, so the crossover's HighPass and
		/// LowPass objects both report these same Lpf entity types.
		/// </summary>
		[XmlAttribute, OutputChannelAffiliation(typeof(LpfFrequency))]
		public double Frequency { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LpfHideFrequency))]
		public bool IsFrequencyHidden { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LpfShape))]
		public int FilterShape { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LpfHideShape))]
		public bool IsFilterShapeHidden { get; set; }

		/// <summary>
		/// Copies all four value-type properties into a new, independent instance.
		/// </summary>
		public object Clone()
		{
			return new OemExternalXOverPassConfig { FilterShape = FilterShape, Frequency = Frequency, IsFilterShapeHidden = IsFilterShapeHidden, IsFrequencyHidden = IsFrequencyHidden };
		}
	}
}
