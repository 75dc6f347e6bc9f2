/*
 * Collects an output channel's EQ as four lists: low shelves, bells, high shelves and FIR points.
 * Low and high shelves share the OemExternalShelfEqPoint type, so only the list that holds a point
 * tells which kind it is. Clone rebuilds each list from clones of its items.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("{BellEqPoints.Count} bell(s), {LowShelfs.Count} Low shelf(s), {HighShelfsPoints.Count} High shelf(s), {OutputFirPoints.Count} output FIR's")]
	public sealed class OemExternalOutputDspEqConfig : ICloneable
	{
		/// <summary>
		/// Without XmlElement, the XmlSerializer writes each collection inside its own wrapper
		/// element named after the property.
		/// </summary>
		public Collection<OemExternalShelfEqPoint> LowShelfs { get; set; }
		public Collection<OemExternalBellEqConfigPointConfig> BellEqPoints { get; set; }
		public Collection<OemExternalShelfEqPoint> HighShelfsPoints { get; set; }
		public Collection<OemExternalOutputFirEqPoint> OutputFirPoints { get; set; }

		public object Clone()
		{
			// Every list must be non-null. An empty list gives an empty copy, and item order is
			// kept because Select keeps it.
			return new OemExternalOutputDspEqConfig
			{
				OutputFirPoints = new Collection<OemExternalOutputFirEqPoint>(OutputFirPoints.Select(i => (OemExternalOutputFirEqPoint)i.Clone()).ToList()),
				LowShelfs = new Collection<OemExternalShelfEqPoint>(LowShelfs.Select(i => (OemExternalShelfEqPoint)i.Clone()).ToList()),
				BellEqPoints = new Collection<OemExternalBellEqConfigPointConfig>(BellEqPoints.Select(i => (OemExternalBellEqConfigPointConfig)i.Clone()).ToList()),
				HighShelfsPoints = new Collection<OemExternalShelfEqPoint>(HighShelfsPoints.Select(i => (OemExternalShelfEqPoint)i.Clone()).ToList()),
			};
		}
	}
}
