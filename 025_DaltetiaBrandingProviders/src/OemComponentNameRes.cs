/*
 * Read-only view of one OEM's component-name entry, built by ComponentNamesProvider from the
 * deserialized OemComponentNames. ComponentNames holds ComponentNameInfoRes items.
 */
namespace Daltetia.Branding.Providers;

using System.Collections.Generic;
using System.Diagnostics;

[DebuggerDisplay("Id:{Id} [{OemName,nq}]")]
internal class OemComponentNameRes : IOemComponentName
{
    public string Id { get; set; }

    public string Notes { get; set; }

    public string OemName { get; set; }

    public string Url { get; set; }

    public IEnumerable<IComponentNameInfo> ComponentNames { get; set; }
}
