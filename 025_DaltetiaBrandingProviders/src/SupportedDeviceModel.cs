/*
 * XML mapping for one device model of an OEM, with all five values stored as attributes. The
 * bootstrapper requires entries of one OEM sharing a ModelNumber to agree on Architecture, Inputs
 * and Outputs.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DebuggerDisplay("Model:{ModelNumber} [{ModelName,nq}] {Architecture,nq} {Inputs}x{Outputs}")]
public sealed class SupportedDeviceModel
{
    [XmlAttribute]
    public int ModelNumber { get; set; }

    [XmlAttribute]
    public string ModelName { get; set; }

    [XmlAttribute]
    public DeviceArchitecture Architecture { get; set; }

    [XmlAttribute]
    public int Inputs { get; set; }

    [XmlAttribute]
    public int Outputs { get; set; }
}
