namespace Daltetia.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    using Daltetia.IO;
    using Daltetia.GarsanixLib;

    /// <summary>
    /// A helper to provide default trace item interface to scalar messages.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Scalar: (Obj,Meth):({Destination}, {MethodNumber}), Payload:{Payload},  DataType:{DataType})")]
    public sealed class GarsanixScalarMessageTraceItem
    {
        /// <summary>
        /// Handle (stationary id of the device in the bus)
        /// </summary>
        [XmlAttribute("h")]
        public uint DeviceHandle { get; set; }

        /// <summary>
        /// Gets or sets the name of device at bus interface
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        [XmlAttribute("dname")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the model number of device at bus interface
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        [XmlAttribute("dtype")]
        public int ModelNo { get; set; }

        /// <summary>
        /// Gets or sets the index on which this message was recorded.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        [XmlAttribute("idx")]
        public long Index { get; set; }

        /// <summary>
        /// Gets or sets the timestamp at which this message was recorded (same as OS time in ticks).
        /// </summary>
        /// <value>
        /// The timestamp in ticks.
        /// </value>
        [XmlAttribute("tidx")]
        public long TimeIndex { get; set; }

        /// <summary>
        /// Gets or sets the destination object identifier.
        /// </summary>
        /// <value>
        /// The destination object identifier.
        /// </value>
        [XmlAttribute("oid")]
        public uint Destination { get; set; }

        /// <summary>
        /// Gets or sets the method identifier.
        /// </summary>
        /// <value>
        /// The method identifier.
        /// </value>
        [XmlAttribute("mid")]
        public uint MethodNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        [XmlAttribute("dt")]
        public DataTypes DataType { get; set; }

        /// <summary>
        /// Gets or sets the payload.
        /// </summary>
        /// <value>
        /// The scalar value.
        /// </value>
        [XmlAttribute("p")]
        public short Payload { get; set; }

        /// <summary>
        /// Gets or sets the interface number at which this message was sent (or received).
        /// </summary>
        /// <value>
        /// The interface number.
        /// </value>
        public int InterfaceNo { get; set; }
    }
}
