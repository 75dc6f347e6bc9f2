/*
 * Event data carrying a binary payload, addressed by object, method and layer numbers plus a type
 * id. The outbound blob bindings fill every field and set NumBytes from the payload length.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    [Serializable, DebuggerDisplay("Binary: (Obj,Meth):({ObjectNumber}, {MethodNumber}), Payload:{Payload}, NumBytes:{NumBytes}" +
        "  TypeId:{TypeId})")]
    public sealed class GarsanixBinaryMessageEventArgs : EventArgs
    {
        [XmlAttribute("oid")]
        public uint ObjectNumber { get; set; }

        [XmlAttribute("mid")]
        public uint MethodNumber { get; set; }

        [XmlAttribute("layer")]
        public ushort LayerNumber { get; set; }

        [XmlAttribute("tid")]
        public uint TypeId { get; set; }

        /// <summary>
        /// Nothing here ties this count to Payload; the outbound bindings set it to Payload.Length
        /// cast to short.
        /// </summary>
        [XmlAttribute("byteCount")]
        public short NumBytes { get; set; }

        [XmlAttribute("payload")]
        public byte[] Payload { get; set; }
    }
}
