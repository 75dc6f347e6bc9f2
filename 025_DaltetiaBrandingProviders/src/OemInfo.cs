/*
 * XML mapping for one OEM as stored in the supported-devices resource. Id, OemName and OemType are
 * attributes, and Url, Notes and the model list are elements. OemBrandingInfoProvider copies each
 * one into OemInfoRes.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

[Serializable]
[DebuggerDisplay("Id:{Id} [{OemName}] {OemType}")]
[EditorBrowsable(EditorBrowsableState.Never)]
[Browsable(false)]
public sealed class OemInfo
{
    public OemInfo()
    {
        this.SupportedModels = new Collection<SupportedDeviceModel>();
    }

    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public string OemName { get; set; }

    [XmlAttribute]
    public OemType OemType { get; set; }

    public string Url { get; set; }

    public string Notes { get; set; }

    public Collection<SupportedDeviceModel> SupportedModels { get; set; }
}
