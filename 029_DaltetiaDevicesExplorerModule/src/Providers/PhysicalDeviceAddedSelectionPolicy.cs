/*
 * Chooses whether a newly added physical device becomes the view's current item, exported as a
 * shared instance under the contract name "physical.device.added.selection.policy". The device is
 * selected when nothing is selected yet and the view already contains it.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [Export("physical.device.added.selection.policy", typeof(IDeviceAddedSelectionPolicy))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PhysicalDeviceAddedSelectionPolicy : IDeviceAddedSelectionPolicy
    {
        private readonly DeviceSelectionInterval _intervalTracker;

        [ImportingConstructor]
        public PhysicalDeviceAddedSelectionPolicy(DeviceSelectionInterval intervalTracker)
        {
            _intervalTracker = intervalTracker;
        }

        public void Apply(Daltetia.Devices.Explorer.Module.ViewModel.DeviceViewModelBase newDevice, ICollectionView view)
        {
            // Both branches call IsElapsed on the injected interval tracker, so each Apply touches
            // it whether or not the device gets selected.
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
