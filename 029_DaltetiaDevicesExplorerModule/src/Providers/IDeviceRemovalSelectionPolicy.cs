/*
 * Contract for an action run against a collection view for a device that is being removed.
 */
using System.ComponentModel;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    internal interface IDeviceRemovalSelectionPolicy
    {
        void Execute(DeviceViewModelBase deviceToRemove, ICollectionView view);
    }
}
