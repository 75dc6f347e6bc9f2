/*
 * One master index row, read from the "reskey", "model", "from" and "to" attributes. The range is
 * inclusive at both ends, so from 1 and to 4 match interfaces 1 through 4.
 */
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
  public sealed class LoadImpedanceTypeEnumsMasterIndexItem
  {
    public LoadImpedanceTypeEnumsMasterIndexItem()
    {
    }

    [XmlAttribute(AttributeName = "reskey")]
    public string ResourceKey
    {
      get; set;
    }

    [XmlAttribute(AttributeName = "model")]
    public int ModelNumber
    {
      get; set;
    }

    [XmlAttribute(AttributeName = "from")]
    public int FromInterfaceNo
    {
      get; set;
    }

    [XmlAttribute(AttributeName = "to")]
    public int ToInterfaceNo
    {
      get; set;
    }
  }
}
