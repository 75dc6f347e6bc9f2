/*
 * XML-serializable record that names one archive member by its object number, method number and
 * layer number, written as the attributes oid, mid and layer.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO
{
    [Serializable]
    [DebuggerDisplay("(Object, Method, layer) : ({ObjectNumber}, {MethodNumber}, {LayerNumber})")]
    public sealed class ArchiveEntityMemberInfoItem 
    {
        [XmlAttribute(AttributeName = "oid")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute(AttributeName = "mid")]
        public uint MethodNumber { get; set; }

        [XmlAttribute(AttributeName = "layer")]
        public ushort LayerNumber { get; set; }
    }
}
