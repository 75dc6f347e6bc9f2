using System;
using System.ComponentModel.Composition;
using System.Linq;

using CountlyAnalytics;

using Prism.Regions;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Removes registered views from specified region.
    /// </summary>
    [Export(typeof(IRegionViewRemovalProvider)), PartCreationPolicy(CreationPolicy.Any)]
    internal sealed class RegionViewRemovalProvider : IRegionViewRemovalProvider
    {
        #region Fields

        /// <summary>
        /// Work.
        /// </summary>
        private readonly IRegionManager _regionManager;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="regionManager">
        /// Prism region services.
        /// </param>
        [ImportingConstructor]
        public RegionViewRemovalProvider(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Removes all views from the named region of the Prism UI.
        /// </summary>
        /// <param name="regionName">
        /// Name of region.
        /// </param>
        public void RemoveAll(string regionName)
        {
            // The region indexer throws when no region of that name is registered.
            IRegion region = _regionManager.Regions[regionName];

            // The views are copied first because removing from region.Views while enumerating it
            // would change the collection under the loop.
            var views = region.Views.ToList();
            // Each view is removed on its own, so one failure does not stop the rest from being
            // removed.
            views.ForEach(i => RemoveRegionSafely(i, region, regionName));
        }

        /// <summary>
        /// Removes safely the specified view, logging any failure.
        /// </summary>
        /// <param name="i">
        /// View instance.
        /// </param>
        /// <param name="region">
        /// Region that hosts view.
        /// </param>
        /// <param name="regionName">
        /// Name of region.
        /// </param>
        private void RemoveRegionSafely(object i, IRegion region, string regionName)
        {
            try
            {
                region.Remove(i);
            }
            catch (Exception ex)
            {
                // The failure is wrapped with the region name and context and logged, not
                // rethrown, so RemoveAll always returns normally once the region is found.
                AggregateException noview = new AggregateException($"failed to remove region {region.Name} {region.Context} from {regionName}.", ex);
                CrashLogger.LogException(noview);
            }
        }
        #endregion Methods
    }
}
