/*
 * One "item" element of a load impedance type resource. The "chan" attribute is read into
 * IsBridged and the nested "item" elements into Items, whose Key and Value are copied into the
 * provider's results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{  
  [Serializable]
  [DebuggerDisplay("Channel: {ChannelNumber}")]
  public sealed class LoadImpedanceTypeItem
  {
    public LoadImpedanceTypeItem()
    {
    }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "chan")]
    public int IsBridged
    {
      get; set;
    }

    [System.Xml.Serialization.XmlElement(ElementName = "item")]
    public List<EnumValueResourceItem> Items
    {
      get
      {
        return _items;
      }
      set
      {
        _items = value;
      }
    }
    private List<EnumValueResourceItem> _items;
  }
}
