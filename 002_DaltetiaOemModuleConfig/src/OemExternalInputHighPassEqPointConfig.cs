/*
 * Holds the high-pass point of an input EQ: a frequency and an integer filter shape, each with a
 * hide flag, serialized as XML attributes.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{Frequency}Hz Shape:{FilterShape}")]
	public sealed class OemExternalInputHighPassEqPointConfig : ICloneable
	{
		[XmlAttribute]
		public double Frequency { get; set; }
		[XmlAttribute]
		public bool IsFrequencyHidden { get; set; }
		[XmlAttribute]
		public int FilterShape { get; set; }
		[XmlAttribute]
		public bool IsFilterShapeHidden { get; set; }

        /// <summary>
        /// Copies all four value-type properties, so the copy is fully independent of the source.
        /// </summary>
        public object Clone()
        {
            return new OemExternalInputHighPassEqPointConfig { IsFrequencyHidden = IsFrequencyHidden, Frequency = Frequency, FilterShape = FilterShape, IsFilterShapeHidden = IsFilterShapeHidden};
        }
    }
}
