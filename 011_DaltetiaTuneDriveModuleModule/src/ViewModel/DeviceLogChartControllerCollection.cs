/*
 * A single shared, exported observable list of DeviceLogChartControllerViewModel items, so every
 * importer in the same container sees the same instances.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export(typeof(DeviceLogChartControllerCollection))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceLogChartControllerCollection
        : ObservableCollection<DeviceLogChartControllerViewModel>
    { }
}
