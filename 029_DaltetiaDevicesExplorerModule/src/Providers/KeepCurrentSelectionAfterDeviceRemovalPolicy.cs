/*
 * Decides what the collection view's current item becomes when a device is about to be removed,
 * and is exported as the shared IDeviceRemovalSelectionPolicy. Selection is left alone unless the
 * device being removed is the current one. Then the single remaining device is selected, or the
 * selection is cleared when zero or several remain.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Devices.Explorer.Module.ViewModel;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [Export(typeof(IDeviceRemovalSelectionPolicy))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class KeepCurrentSelectionAfterDeviceRemovalPolicy : IDeviceRemovalSelectionPolicy
    {
        /// <summary>
        /// Injected interval tracker, queried only when the lone remaining device is selected; its
        /// result is not used here.
        /// </summary>
        private readonly DeviceSelectionInterval _selectionInterval;

        [ImportingConstructor]
        public KeepCurrentSelectionAfterDeviceRemovalPolicy(DeviceSelectionInterval selectionInterval)
        {
            _selectionInterval = selectionInterval;
        }

        public void Execute(DeviceViewModelBase deviceToRemove, ICollectionView view)
        {
            if (view.CurrentItem == null)
                return;
            
            if (view.CurrentItem == deviceToRemove)
            {
                // The view can still hold deviceToRemove at this point, so it is excluded by
                // equality. For example, three devices with the current one removed leave two,
                // which falls to the default case and clears the selection.
                var remainingItems = view.OfType<DeviceViewModelBase>().Except(new[] { deviceToRemove }).ToList();
                switch (remainingItems.Count)
                {
                    case 0:
                        //--> nothing remaining, clear the selection.
                        view.MoveCurrentTo(null);
                        break;
                    case 1:
                        _selectionInterval.IsElapsed();
                        //--> only one remaining device available after removal, so select it
                        view.MoveCurrentTo(remainingItems.First());
                        break;
                    default:
                        //--> multiple items remaining after removal, clear the selection.
                        view.MoveCurrentTo(null);
                        break;
                }
            }
        }
    }
}
