/*
 * Stores one bell EQ point: frequency, width, gain and an all-pass flag, with a hide flag for each
 * of the first three. The XmlSerializer writes every property as an attribute.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{Frequency}Hz {Width}Q {Gain}dB  [Index#:{Index}]")]
	public sealed class OemExternalBellEqConfigPointConfig : ICloneable
	{
		/// <summary>
		/// Index is copied unchanged, and nothing here keeps it unique within a collection.
		/// </summary>
		[XmlAttribute]
		public int Index { get; set; }
		[XmlAttribute]
		public double Frequency { get; set; }
		[XmlAttribute]
		public double Width { get; set; }
		[XmlAttribute]
		public double Gain { get; set; }
		[XmlAttribute]
		public bool IsFrequencyHidden { get; set; }
		[XmlAttribute]
		public bool IsWidthHidden { get; set; }
		[XmlAttribute]
		public bool IsGainHidden { get; set; }
        [XmlAttribute]
        public bool IsAllPassFilterOn { get; set; }

        /// <summary>
        /// Copies all eight properties. They are all value types, so the copy shares nothing with
        /// the source.
        /// </summary>
        public object Clone()
        {
             return new OemExternalBellEqConfigPointConfig() { Index = Index, IsAllPassFilterOn = IsAllPassFilterOn, Frequency = Frequency, Width = Width, Gain = Gain, IsFrequencyHidden = IsFrequencyHidden, IsGainHidden = IsGainHidden, IsWidthHidden = IsWidthHidden };
        }
	}

}
