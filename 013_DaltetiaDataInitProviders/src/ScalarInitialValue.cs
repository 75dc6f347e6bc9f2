/*
 * One scalar initial value: a 16-bit number stored for an object and method number, read from the
 * o, m and v XML attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Init.Providers
{
    [DebuggerDisplay("(obj, meth): ({ObjectNumber}, {MethodNumber}) => {Value}")]
    [Serializable()]
    public sealed class ScalarInitialValue
    {
        [XmlAttribute(AttributeName="o")]
        public uint ObjectNumber { get; set; }
        [XmlAttribute(AttributeName="m")]
        public uint MethodNumber { get; set; }
        [XmlAttribute("v")]
        public short Value { get; set; }
    }
}
