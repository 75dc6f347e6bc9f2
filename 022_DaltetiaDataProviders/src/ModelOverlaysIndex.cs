/*
 * XML root of one model's overlay index, made of a "model" attribute and repeated "item" elements
 * read into IndexItems as OverlayIndexItem entries.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
	[DebuggerDisplay("ModelNo: {ModelNo}")]
	[System.Serializable]
	public sealed class ModelOverlaysIndex
	{   
		[XmlAttribute("model")]
		public int ModelNo { get; set; }
  
		[XmlElement("item")]
		public List<OverlayIndexItem> IndexItems { get; set; }
  }
}
