namespace Daltetia.Devices.Explorer.Module
{
    using System.ComponentModel.Composition;

    using Prism.Mef.Modularity;
    using Prism.Modularity;
    using Prism.Regions;

    using Daltetia.Devices.Explorer.Module.Views;
    using Daltetia.Host.Infrastructure;

    /// <summary>
    /// Puts the virtual devices flyout into the shell's flyout region, where
    /// ShowVirtualDevicesFlyoutCommand looks for it. The devices list itself is reached by the
    /// shell's navigation to "AllDevicesView".
    /// </summary>
    [ModuleExport(typeof(DevicesExplorerModule))]
    public sealed class DevicesExplorerModule : IModule
    {
        [Import]
        public IRegionManager RegionManager;

        public void Initialize()
        {
            RegionManager.RegisterViewWithRegion(RegionNames.FlyoutRegion, typeof(VirtualDevicesSelectorView));
        }
    }
}
