/*
 * Answers whether a named Prism region holds any view at all, or a view whose runtime type is
 * exactly T.
 */
#nullable enable
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Regions;
namespace Daltetia.Host.Infrastructure.Providers;

[Export(typeof(IRegionViewResidencyProvider))]
[PartCreationPolicy(CreationPolicy.Any)]
internal sealed  class RegionViewResidencyProvider: IRegionViewResidencyProvider
{
    private readonly IRegionManager _regionManager;

    [ImportingConstructor]
    public RegionViewResidencyProvider(IRegionManager regionManager)
    {
        _regionManager = regionManager;
    }

    public bool ContainsViewOfType<T>(string regionName)
    {
        var type = typeof(T);
        var region = _regionManager.Regions[regionName];
        var views =  region.Views.ToList();
        // The match is on the exact type, so a view whose type only derives from T does not count.
        return views.Any(i => i.GetType() == type);
    }

    public bool ContainsViews(string regionName)
    {
        var region = _regionManager.Regions[regionName];
        var views =  region.Views.ToList();
        return views.Any();
    }
}
