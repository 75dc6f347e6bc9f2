/*
 * Lists the states an explorer view can show, from startup and empty results to found modules or a
 * split view.
 */
namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public enum ExplorerViews
    {
        NoDiscoveryServicesFound,
        NoDevicesFound,
        NoModulesFound,
        NoModuleDefined,
        ModulesFound,
        SplitView,
        Starting
    }
}
