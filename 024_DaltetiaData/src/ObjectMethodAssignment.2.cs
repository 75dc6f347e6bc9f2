/*
 * Maps an object number and a method number to a method data type. All three values are read from
 * the short XML attribute names o, m and mt.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DebuggerDisplay("(Obj, Meth): ({ObjectNumber,nq}, {MethodNumber,nq}),  Type No: {MethodDataType,nq}")]
    public class ObjectMethodAssignment
    {
        [XmlAttribute(AttributeName = "o")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "m")]
        public uint MethodNumber { get; set; }

        [XmlAttribute(AttributeName = "mt")]
        public uint MethodDataType { get; set; }
    }
}
