/*
 * Read-only view of one component name and its index, filled by ComponentNamesProvider.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.Runtime.CompilerServices;

internal sealed class ComponentNameInfoRes : IComponentNameInfo
{
    public string Name { get; internal set; }
    public int Index { get; internal set; }
}
