/*
 * Contract for applying a policy to a newly added device within a collection view.
 */
using System.ComponentModel;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    internal interface IDeviceAddedSelectionPolicy
    {
        void Apply(DeviceViewModelBase newDevice, ICollectionView view);
    }
}
