/*
 * One binary initial value for an (object, method) pair, read from the o, m and v XML attributes,
 * with v holding the bytes as base64.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Init.Providers
{
    [DebuggerDisplay("(obj, meth): ({ObjectNumber}, {MethodNumber}) {Value.Length} byte(s)")]
    [Serializable()]
    public sealed class BinaryInitialValue
    {
        [XmlAttribute(AttributeName="o")]
        public uint ObjectNumber { get; set; }
        [XmlAttribute(AttributeName="m")]
        public uint MethodNumber { get; set; }
        [XmlAttribute("v")]
        public byte[] Value { get; set; }
    }
}
