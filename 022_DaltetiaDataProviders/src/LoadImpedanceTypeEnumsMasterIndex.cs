/*
 * XML root of the load impedance type master index, made of repeated "item" rows that
 * LoadImpedanceTypeValuesProvider filters by model and interface range.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
  [Serializable]
  [DebuggerDisplay("Model: {ModelNumber} Channel count: {Channels.Count}")]
  public sealed class LoadImpedanceTypeEnumsMasterIndex
  {
    public LoadImpedanceTypeEnumsMasterIndex()
    {
    }

    [XmlElement(ElementName = "item")]
    public LoadImpedanceTypeEnumsMasterIndexItem[] Items
    {
      get; set;
    }
  }
}
