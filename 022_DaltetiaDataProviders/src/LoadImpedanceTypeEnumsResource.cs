/*
 * One decompressed load impedance type resource, with a "desc" description and repeated "item"
 * elements. LoadImpedanceTypeValuesProvider turns each element into one
 * LoadImpedanceTypeEnumsResult, in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
  [Serializable]
  [DebuggerDisplay("{Description}  Channels: {Channels.Count}")]
  public sealed class LoadImpedanceTypeEnumsResource
  {
    public LoadImpedanceTypeEnumsResource()
    {
    }

    [XmlAttribute(AttributeName = "desc")]
    public string Description
    {
      get; set;
    }
    
    [XmlElement(ElementName = "item")]
    public List<LoadImpedanceTypeItem> BridgeLoadImpedanceTypeItems
    {
      get; set;
    }
  }
}
