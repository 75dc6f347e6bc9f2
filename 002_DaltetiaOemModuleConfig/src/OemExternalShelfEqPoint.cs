/*
 * Holds one shelf EQ point: frequency, slope and gain, each with a hide flag, plus an Id. The
 * input low-shelf list and the output low-shelf and high-shelf lists all use it, and every
 * property is written as an XML attribute.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{Frequency}Hz (Hidden level (0 is shown):{IsFrequencyHidden}) {Slope}Q (Hidden level (0 is shown):{IsSlopeHidden}) {Gain}dB (Hidden level (0 is shown):{IsGainHidden}) [Id:{Id}]")]
	public sealed class OemExternalShelfEqPoint : ICloneable
	{
		[XmlAttribute]
		public int Id { get; set; }
		[XmlAttribute]
		public double Frequency { get; set; }
		[XmlAttribute]
		public double Slope { get; set; }
		[XmlAttribute]
		public double Gain { get; set; }
		[XmlAttribute]
		public bool IsFrequencyHidden { get; set; }
		[XmlAttribute]
		public bool IsSlopeHidden { get; set; }
		[XmlAttribute]
		public bool IsGainHidden { get; set; }

        /// <summary>
        /// Copies all seven value-type properties, giving a fully independent copy.
        /// </summary>
        public object Clone()
        {
            return new OemExternalShelfEqPoint { Id = Id, Frequency = Frequency, Slope = Slope, Gain = Gain, IsFrequencyHidden = IsFrequencyHidden, IsSlopeHidden = IsSlopeHidden, IsGainHidden = IsGainHidden };
        }
	}
}
