/*
 * Holds a model number and its minimum supported firmware version, each serialized as an XML
 * attribute rather than as a child element.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.IO.Providers
{
    [Serializable]
    [DebuggerDisplay("")]
    public sealed class DeviceModelFirmwareInformation
    {
        [XmlAttribute]
        public int ModelNumber { get; set; }

        [XmlAttribute]
        public int MinimumSupportedFirmwareVersion { get; set; }
    }
}
