/*
 * XML-serializable record naming one archive entity member by object number, method number and
 * layer number.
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

        /// <summary>
        /// Layer is a 16-bit value written as the layer attribute, next to the oid and mid
        /// attributes.
        /// </summary>
        [XmlAttribute(AttributeName = "layer")]
        public ushort LayerNumber { get; set; }
    }
}
