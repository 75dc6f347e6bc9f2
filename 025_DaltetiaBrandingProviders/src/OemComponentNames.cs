/*
 * XML mapping for one OEM's component-name entry. Id and OemName are attributes, and Url, Notes
 * and the name list are elements. It is hidden from editors and property grids.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Security;

[Serializable]
[EditorBrowsable(EditorBrowsableState.Never)]
[Browsable(false)]
[DebuggerDisplay("Id:{Id} {OemName,nq}")]
public sealed class OemComponentNames
{
    public OemComponentNames()
    {
        // A new instance starts with an empty list rather than null.
        this.ComponentNames = new Collection<BrandComponentName>();
    }
    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public string OemName { get; set; }

    public string Url { get; set; }

    public string Notes { get; set; }

    public Collection<BrandComponentName> ComponentNames { get; set; }
}
