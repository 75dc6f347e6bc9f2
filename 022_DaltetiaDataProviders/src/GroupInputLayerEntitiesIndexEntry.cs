/*
 * One row of a group input layer index, read from the "chan", "lay", "if" and "key" attributes.
 * GroupInputLayerResourceIndexes picks a row only when channel, layer and interface all match.
 * XmlSerializer needs the public parameterless constructor.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
	[Serializable]
	public sealed class GroupInputLayerEntitiesIndexEntry
	{
    public GroupInputLayerEntitiesIndexEntry()
    {
    }

		[XmlAttribute("chan")]
		public int ChannelNumber { get; set; }

		[XmlAttribute("lay")]
		public int LayerNumber { get; set; }

    [XmlAttribute("if")]
    public int InterfaceNo { get; set; }
    
		/// <summary>
		/// Relative to the "Daltetia.Data.Providers.Resources." prefix, which the caller prepends.
		/// </summary>
		[XmlAttribute("key")]
		public string ResourceKey { get; set; }
	}
}
