using GongSolutions.Wpf.DragDrop.Utilities;
using Prism.Events;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;
using Prism.Modularity;
using Daltetia.NetworkConfig.Explorer.Module.Views;
using Prism.Regions;
using Daltetia.Host.Infrastructure;
using System.Net.NetworkInformation;
using Daltetia.Diagnostics;
using Prism.Mef.Modularity;
using System.ComponentModel.Composition;

namespace Daltetia.Devices.Explorer.Module
{
    /// <summary>
    /// Loaded by MEF only when requested, not at startup, so nothing here runs until the host asks
    /// for this module.
    /// </summary>
    [ModuleExport(typeof(NetworkConfigExplorerModule), InitializationMode = InitializationMode.OnDemand)]
    public sealed class NetworkConfigExplorerModule : IModule
    {
        // The dependency injection framework will initialize this field,
        // and make it available for you to use in your code
        [Import]
        public IRegionManager RegionManager;

        /// <summary>
        /// Empty: no view is registered with the region manager here, so the view must be resolved
        /// elsewhere by its export name.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
