using System.ComponentModel;
using System.ComponentModel.Composition;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [Export("virtual.device.added.selection.policy", typeof(IDeviceAddedSelectionPolicy))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualDeviceAddedSelectionPolicy : IDeviceAddedSelectionPolicy
    {
        private readonly DeviceSelectionInterval _intervalTracker;

        [ImportingConstructor]
        public VirtualDeviceAddedSelectionPolicy(DeviceSelectionInterval intervalTracker)
        {
            _intervalTracker = intervalTracker;
        }

        public void Apply(DeviceViewModelBase newDevice, ICollectionView view)
        {
            if (view.CurrentItem == null && view.Contains(newDevice))
            {
                _intervalTracker.IsElapsed();
                view.MoveCurrentTo(newDevice);
            }
            else
            {
                bool timeElapsedFirst = _intervalTracker.IsElapsed();
                if (view.CurrentItem == null && view.Contains(newDevice) && timeElapsedFirst)
                {
                    view.MoveCurrentTo(newDevice);
                }
            }
        }
    }
}
