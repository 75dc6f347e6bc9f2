/*
 * Keeps an observable list of the machine's network adapters in step with the system for binding
 * from the GUI. Each refresh reads the adapters on the calling thread and then hands the result to
 * a dispatch action. That action applies the result as a diff under a lock on the collection. A
 * numbered request counter lets an older read be skipped once a newer one has been applied.
 */
using Daltetia.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;

namespace Daltetia.Host.Infrastructure
{
    [Export(typeof(NetworkInterfacesProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NetworkInterfacesProvider
    {
        private readonly ObservableCollection<LocalNetworkAdapter> _networkInterfaces = new ObservableCollection<LocalNetworkAdapter>();

        private readonly ILocalNetworkInfo _localNetworkInfo;
        private readonly Action<Action> _dispatch;

        private readonly bool _subscribed;

        private long _requestedRefresh;
        private long _appliedRefresh;

        private static readonly NetworkInterfacesComparer _comparer = new NetworkInterfacesComparer();

        /// <summary>
        /// Runs the chained constructor first, so the initial Refresh happens before the system
        /// event handlers are attached.
        /// </summary>
        private NetworkInterfacesProvider() : this(LocalNetworkInfo.Default, DispatchToGui)
        {
            NetworkChange.NetworkAddressChanged += AddressChangedCallback;
            NetworkChange.NetworkAvailabilityChanged += AvailabilityChangedCallback;
            _subscribed = true;
        }

        /// <summary>
        /// Takes the adapter source and the dispatcher as parameters and subscribes to nothing,
        /// leaving _subscribed false so the finalizer skips the unsubscribe.
        /// </summary>
        internal NetworkInterfacesProvider(ILocalNetworkInfo localNetworkInfo, Action<Action> dispatch)
        {
            _localNetworkInfo = localNetworkInfo;
            _dispatch = dispatch;

            NetworkInterfaces = new ReadOnlyObservableCollection<LocalNetworkAdapter>(_networkInterfaces);

            Refresh();
        }

        ~NetworkInterfacesProvider()
        {
            if (!_subscribed)
                return;

            NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
            NetworkChange.NetworkAvailabilityChanged -= AvailabilityChangedCallback;
        }

        public ReadOnlyObservableCollection<LocalNetworkAdapter> NetworkInterfaces { get; }

        /// <summary>
        /// Copies the list under the same lock that Apply holds, so a caller on another thread
        /// never sees a half-applied diff.
        /// </summary>
        public IReadOnlyList<LocalNetworkAdapter> Snapshot()
        {
            lock (_networkInterfaces)
                return _networkInterfaces.ToList();
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            Refresh();
        }

        private void AvailabilityChangedCallback(object sender, NetworkAvailabilityEventArgs e)
        {
            Refresh();
        }

        internal void Refresh()
        {
            var request = Interlocked.Increment(ref _requestedRefresh);

            IReadOnlyList<LocalNetworkAdapter> current;

            try
            {
                current = _localNetworkInfo.GetAdapters();
            }
            catch (Exception e)
            {
                // After a failed read the list stays as it was and nothing is dispatched.
                Console.WriteLine("NetworkInterfacesProvider.Refresh failed to read the adapters: " + e.Message);

                return;
            }

            _dispatch(() => Apply(request, current));
        }

        private void Apply(long request, IReadOnlyList<LocalNetworkAdapter> current)
        {
            lock (_networkInterfaces)
            {
                // Skips stale results. If reads 1 and 2 run and 2 is applied first,
                // _appliedRefresh becomes 2, and the later call with 1 returns without touching
                // the list.
                if (request < _appliedRefresh)
                    return;

                _appliedRefresh = request;

                // Diffs by the comparer instead of replacing the list, so entries matched on both
                // sides keep their existing instance and bound views see only real removals and
                // additions.
                var itemsToRemove = _networkInterfaces.Except(current, _comparer).ToList();
                var itemsToAdd = current.Except(_networkInterfaces, _comparer).ToList();

                itemsToRemove.ForEach(a => _networkInterfaces.Remove(a));
                itemsToAdd.ForEach(_networkInterfaces.Add);
            }
        }

        private static void DispatchToGui(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;

            // Runs the action inline when there is no WPF application or when already on its
            // thread; otherwise Invoke blocks until the GUI thread has run it.
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
