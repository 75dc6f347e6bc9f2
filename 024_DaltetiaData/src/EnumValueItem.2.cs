/*
 * Pairs a string Key with an integer Value, both read and written as XML attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DebuggerDisplay("Key: {Key}, Garsanix value:{Value}")]
    public class EnumValueItem
    {
        [XmlAttribute]
        public int Value { get; set; }

        [XmlAttribute]
        public string Key { get; set; }
    }
}
