/*
 * Names the alternative display states of the all-devices view model.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel
{
    public enum AllDevicesViewModelView
    {
        DevicesFound,
        NoDevicesFound,
        NoDiscoveryServicesFound,
        SplitView,
        Starting,
    }
}
