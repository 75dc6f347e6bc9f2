/*
 * Tracks whether the device count changed while the user was away from the Network view; being on
 * that view, or calling Acknowledge, clears the flag.
 */
using Daltetia.Host.Infrastructure;

namespace Daltetia.Host.ViewModel
{
    internal sealed class NetworkChangeIndicator
    {
        private int _lastKnownDeviceCount;

        public bool HasUnseenChanges { get; private set; }

        public void RecordDeviceCount(int deviceCount, ShellViews currentView)
        {
            var countChanged = deviceCount != _lastKnownDeviceCount;
            _lastKnownDeviceCount = deviceCount;

            // On the Network view the flag clears even if the count changed; elsewhere only a
            // change sets it. The stored count starts at 0, so counts of 0 then 3 recorded away
            // from that view set it.
            if (currentView == ShellViews.Network)
            {
                HasUnseenChanges = false;
            }
            else if (countChanged)
            {
                HasUnseenChanges = true;
            }
        }

        public void Acknowledge() => HasUnseenChanges = false;
    }
}
