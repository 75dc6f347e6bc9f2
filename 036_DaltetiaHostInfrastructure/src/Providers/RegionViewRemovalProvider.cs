/*
 * Removes every view from a named Prism region one at a time. A removal that throws is logged, and
 * the remaining views are still removed.
 */
#nullable enable

using System;
using System.ComponentModel.Composition;
using System.Linq;
using CountlyAnalytics;
using Prism.Regions;
namespace Daltetia.Host.Infrastructure.Providers;

[Export(typeof(IRegionViewRemovalProvider))]
[PartCreationPolicy(CreationPolicy.Any)]
internal sealed class RegionViewRemovalProvider : IRegionViewRemovalProvider
{
    private readonly IRegionManager _regionManager;

    [ImportingConstructor]
    public RegionViewRemovalProvider(IRegionManager regionManager)
    {
        _regionManager = regionManager;
    }

    public void RemoveAll(string regionName)
    {
        var region = _regionManager.Regions[regionName];
        // The snapshot from ToList keeps the sequence being iterated from changing as views are
        // removed.
        var views = region.Views.ToList();
        views.ForEach(i => RemoveRegionSafely(i, region, regionName));
    }

    private void RemoveRegionSafely(object view, IRegion region, string regionName)
    {
        try
        {
            region.Remove(view);
        }
        catch (Exception ex)
        {
            // The exception is wrapped with the region names for the log and then swallowed.
            CrashLogger.LogException(new AggregateException($"failed to remove region {region.Name} {region.Context} from {regionName}.", ex));
        }
    }
}
