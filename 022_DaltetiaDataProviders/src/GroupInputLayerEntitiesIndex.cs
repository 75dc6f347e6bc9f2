/*
 * XML shape of one model's group input layer index, made of a "model" attribute and repeated
 * "item" entries. The constructor starts Items as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
  [Serializable]
  public sealed class GroupInputLayerEntitiesIndex
  {
		[XmlElement("item")]
    public List<GroupInputLayerEntitiesIndexEntry>
      Items { get; set; }

    [XmlAttribute("model")]
    public int 
      DeviceModelNo { get; set; }

    public GroupInputLayerEntitiesIndex()
    {
      Items = new List<GroupInputLayerEntitiesIndexEntry>();
    }
  }
}
