using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Regions;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    ///  Checks whether a prism region contains a view.
    /// </summary>
    [Export(typeof(IRegionViewResidencyProvider))]
    [PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class RegionViewResidencyProvider : IRegionViewResidencyProvider
    {
        private readonly IRegionManager _regionManager;

        [ImportingConstructor]
        public RegionViewResidencyProvider(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        /// <summary>
        /// Returns whether a prism region contains a view of a particular type.
        /// </summary>
        /// <typeparam name="T">The type of view to find in a region.</typeparam>
        /// <param name="regionName">The name of the region to search.</param>
        /// <returns>
        /// True if the region contains an instance of a view of the same type provided, 
        /// otherwise false if none are found.
        /// </returns>
        public bool ContainsViewOfType<T>(string regionName)
        {
            var targetType = typeof(T);
            var region = _regionManager.Regions[regionName];
            List<object> views = region.Views.ToList();
            return views.Any(i => i.GetType() == targetType);
        }

        /// <summary>
        /// Returns whether a prism region contains any views.
        /// </summary>
        /// <param name="regionName">The name of the region to search.</param>
        /// <returns>
        /// True if the region contains views, otherwise false if none are found.
        /// </returns>
        public bool ContainsViews(string regionName)
        {
            var region = _regionManager.Regions[regionName];
            var views = region.Views.ToList();
            return views.Any();
        }
    }
}
