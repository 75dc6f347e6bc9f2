/*
 * Event data for a single 16-bit value, addressed by object, method and layer numbers plus a type
 * id.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data
{
    [Serializable]
    [DebuggerDisplay("Scalar: (Obj,Meth,layer):({ObjectNumber}, {MethodNumber}, {LayerNumber}), Payload:{Payload},  TypeId:{TypeId})")]
    public sealed class GarsanixScalarMessageEventArgs : EventArgs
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
        /// The outbound scalar bindings clamp the scaled, rounded input to the short range before
        /// storing it; for example, 200.0 × 200 = 40000 becomes 32767.
        /// </summary>
        [XmlAttribute("payload")]
        public short Payload { get; set; }
    }
}
