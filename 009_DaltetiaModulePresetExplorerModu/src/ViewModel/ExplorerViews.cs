/*
 * Names the explorer's display states, from no discovery services to starting.
 */
namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal enum ExplorerViews
    {
        NoDiscoveryServicesFound = 0,
        NoDevicesFound,
        NoModulesConfigured,
        DevicesWithModulesConfigured,
        Starting
    }
}
