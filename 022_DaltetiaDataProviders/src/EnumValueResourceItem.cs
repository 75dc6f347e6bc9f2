/*
 * One XML-serialized pairing of a resource key with its Garsanix integer value, both read from
 * attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Key: {Key}, Garsanix value:{Value}")]
    public sealed class EnumValueResourceItem
    {
        [XmlAttribute] public int Value { get; set; }
        [XmlAttribute] public string Key { get; set; }
    }
}
