/*
 * XML shapes for a quantised table of short values: each item pairs an index in attribute i with a
 * short value in attribute r, and a sequence holds a description and its repeated item elements.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    [Serializable]
	[DebuggerDisplay("Real world value:{Value.ToString(),nq}")]
	public sealed class EmbedShortQuantizedItem
	{
		[XmlAttribute("i")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerHidden]
		public int Index { get; set; }

		[XmlAttribute("r")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[DebuggerHidden]
		public short Value { get; set; }
	}

    [Serializable]
	[DebuggerDisplay("{Description,nq}   {Values.Length,nq} item(s)")]
	public sealed class EmbedShortQuantizedSequence
	{
		[XmlAttribute("desc")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string Description;

		[XmlElement("item")]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EmbedShortQuantizedItem[] Values;
	}
}
