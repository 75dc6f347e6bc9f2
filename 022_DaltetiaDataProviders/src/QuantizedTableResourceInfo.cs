/*
 * One XML index entry linking a table key in attribute k to a resource name in rk, plus a
 * description.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    [Serializable]
	public sealed class QuantizedTableResourceInfo {
		[XmlAttribute ("k")]
		public int Key { get; set; }

		[XmlAttribute ("rk")]
		public string ResourceKey { get; set; }

		[XmlAttribute ("desc")]
		public string Description { get; set; }
	}
}
