/*
 * XML-serialisable pair that maps a device model number to its lowest supported firmware version,
 * with both values written as attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO.Providers
{
    [Serializable()]
    [DebuggerDisplay("")]
    public sealed class DeviceModelFirmwareInformation
    {
        [XmlAttribute]
        public int ModelNumber { get; set; }

        [XmlAttribute]
        public int MinimumSupportedFirmwareVersion { get; set; }
    }
}
