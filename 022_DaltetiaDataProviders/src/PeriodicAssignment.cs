/*
 * XML-serializable record naming an object and method to be polled periodically, together with the
 * period and a data type number. These are stored in the short attributes o, m, t and mt.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("(Obj, Meth): ({ObjectNumber,nq}, {MethodNumber,nq}),  Period: {Period,nq}ms  Type No: {MethodDataType,nq}")]
    public sealed class PeriodicAssignment
    {
        [XmlAttribute(AttributeName = "o")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "m")]
        public uint MethodNumber { get; set; }

        ///<summary>The measurement polling period requested of the DSP (measuring object) in mS duration (milliseconds).</summary>
        [XmlAttribute(AttributeName = "t")]
        public uint Period { get; set; }

        [XmlAttribute(AttributeName = "mt")]
        public uint MethodDataType { get; set; }
    }
}
