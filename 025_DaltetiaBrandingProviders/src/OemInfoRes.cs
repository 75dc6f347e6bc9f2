/*
 * Read-only view of one OEM, built by OemBrandingInfoProvider, with internal setters so only this
 * assembly can fill it. SupportedModels holds SupportedDeviceModelRes items. The entry added under
 * a debugger shares the same list object with another OEM.
 */
namespace Daltetia.Branding.Providers;

using System.Collections.Generic;
using System.Diagnostics;
using Properties;

[DebuggerDisplay("Id:{Id} [{OemName}] {OemType}")]
internal sealed class OemInfoRes : IOemInfo
{
    public string Id { get; internal set; }

    public string Notes { get; internal set; }

    public string OemName { get; internal set; }

    public IEnumerable<ISupportedDeviceModel> SupportedModels { get; internal set; }

    public string Url { get; internal set; }

    public OemType OemType { get; internal set; }

    /// <summary>
    /// With the "[{0}] {1}" format, Id "Evtalin.DevUser" and OemName "Evtalin.DevUser" give
    /// "[Evtalin.DevUser] Evtalin.DevUser".
    /// </summary>
    public override string ToString()
    {
        return string.Format(Resources.OemInfoToStringFmt, Id, this.OemName);
    }
}
