/*
 * Groups an input channel's EQ: lists of low-shelf and bell points, plus one FIR high shelf and
 * one high-pass point. Clone deep-copies each of them.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	public sealed class OemExternalInputDspEqConfig : ICloneable
	{
		/// <summary>
		/// XmlElement on a collection writes each item as a repeated lowshelf element directly
		/// inside the parent, with no wrapping element. Bells appear the same way as bell elements.
		/// </summary>
		[XmlElement(ElementName = "lowshelf")]
		public Collection<OemExternalShelfEqPoint> LowShelfs { get; set; }
		[XmlElement(ElementName = "bell")]
		public Collection<OemExternalBellEqConfigPointConfig> Bells { get; set; }
		public OemExternalInputFirEqPoint FirHighShelf { get; set; }
		public OemExternalInputHighPassEqPointConfig HighPass { get; set; }

		public object Clone()
		{
			// All four properties must be non-null. An empty collection yields a new empty
			// collection, and Select keeps the item order.
			return new OemExternalInputDspEqConfig
			{
				LowShelfs = new Collection<OemExternalShelfEqPoint>(LowShelfs.Select(i => (OemExternalShelfEqPoint)i.Clone()).ToList()),
				Bells = new Collection<OemExternalBellEqConfigPointConfig>(Bells.Select(i => (OemExternalBellEqConfigPointConfig)i.Clone()).ToList()),
				FirHighShelf = (OemExternalInputFirEqPoint)FirHighShelf.Clone(),
				HighPass = (OemExternalInputHighPassEqPointConfig)HighPass.Clone()
			};
		}
	}
}
