/*
 * XML-mapped pair of a name and its index, read by ComponentNamesProvider and copied into
 * ComponentNameInfoRes.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.Diagnostics;
using System.Xml.Serialization;

#region Oem Name

[Serializable]
[DebuggerDisplay("{Name, nq} [{Index,nq}]")]
public sealed class BrandComponentName
{
    [XmlAttribute]
    public int Index { get; set; }

    [XmlAttribute]
    public string Name { get; set; }
}
#endregion
