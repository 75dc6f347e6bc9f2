using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Connects the discovered devices that are green and not attached: at creation, on each
    /// arrival, when the connection session changes, and when asked. A device counts as attached
    /// from its connection (or its place in the supervisor) until that connection raises
    /// DeviceDisconnected, or, if it was never built, until it is lost. A device is green when it
    /// is on the green list, or on no list while the mode is GreenByDefault; the green list wins
    /// over red, and red over amber.
    /// </summary>
    [Export(typeof(IDeviceConnectionWatcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceConnectionWatcher : IDeviceConnectionWatcher
    {
        private readonly AvailableDeviceSupervisor _available;
        private readonly AttachedDeviceSupervisors _attached;
        private readonly IDeviceConnectionSessionInfoProvider _sessionInfoProvider;

        /// <summary>
        /// Handles with a connection request in flight, so a device heard on several adapters is
        /// dialled once.
        /// </summary>
        private readonly HashSet<uint> _dialling = new HashSet<uint>();

        /// <summary>
        /// Handles connected through this watcher (a refused one among them: its connection is
        /// closed, and it is not dialled again until it is lost and arrives anew).
        /// </summary>
        private readonly HashSet<uint> _connected = new HashSet<uint>();

        /// <summary>
        /// Handles whose device's connection has raised DeviceDisconnected since they were last
        /// connected.
        /// </summary>
        private readonly HashSet<uint> _disconnected = new HashSet<uint>();

        [ImportingConstructor]
        public DeviceConnectionWatcher(
            AvailableDeviceSupervisor available,
            AttachedDeviceSupervisors attached,
            IDeviceConnectionSessionInfoProvider sessionInfoProvider)
        {
            _available = available;
            _attached = attached;
            _sessionInfoProvider = sessionInfoProvider;

            _available.DeviceFound += (s, e) => DialUnconnectedGreens(new[] { e });
            _available.DeviceLost += (s, e) => { lock (_dialling) _connected.Remove(e.DeviceHandle); };
            _sessionInfoProvider.SessionChanged += (s, e) => DialUnconnectedGreens();
            if (_attached.Physical != null)
            {
                _attached.Physical.NewDeviceFound += (s, e) => Watch(e.Device);
                _attached.Physical.DevicesCopy.ForEach(Watch);
            }

            DialUnconnectedGreens();
        }

        private void Watch(IDevice device)
        {
            device.DeviceDisconnected -= Device_DeviceDisconnected;
            device.DeviceDisconnected += Device_DeviceDisconnected;
        }

        private void Device_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            lock (_dialling)
                _disconnected.Add(e.DeviceHandle);
        }

        public void DialUnconnectedGreens()
        {
            DialUnconnectedGreens(_available.DiscoveredDevicesCopy());
        }

        public void DialUnconnectedGreens(IEnumerable<IDeviceDiscoveredInfo> connectFrom)
        {
            var snapshot = _sessionInfoProvider.Fetch().GetSnapshot();
            var green = new HashSet<uint>(snapshot.GreenList);
            var red = new HashSet<uint>(snapshot.RedList);
            var amber = new HashSet<uint>(snapshot.AmberList);
            var greenByDefault = snapshot.ConnectionMode == DefaultConnectionMode.GreenByDefault;

            bool IsGreen(uint handle) => green.Contains(handle)
                || (!red.Contains(handle) && !amber.Contains(handle) && greenByDefault);

            // A device stays in the supervisor when its connection drops, and it is unavailable
            // until authenticated: it counts as attached until its connection has raised
            // DeviceDisconnected, and dialling it again then hands the supervisor the new connection.
            var attached = new HashSet<uint>((_attached.Physical?.DevicesCopy ?? new List<IDevice>())
                .Select(d => d.DeviceInfo.DeviceHandle));

            List<IDeviceDiscoveredInfo> toDial;
            lock (_dialling)
            {
                attached.UnionWith(_connected);
                attached.ExceptWith(_disconnected);
                // Bindings already gone (LastSeen set) cannot be connected through.
                toDial = connectFrom
                    .Where(d => !d.LastSeen.HasValue && IsGreen(d.DeviceHandle))
                    .Where(d => !attached.Contains(d.DeviceHandle) && !_dialling.Contains(d.DeviceHandle))
                    .GroupBy(d => d.DeviceHandle)
                    .Select(g => g.First())
                    .ToList();
                toDial.ForEach(d => _dialling.Add(d.DeviceHandle));
            }

            if (toDial.Any())
                _ = Dial(toDial);
        }

        private async Task Dial(List<IDeviceDiscoveredInfo> devices)
        {
            try
            {
                var result = await _available.RequestConnection(devices).ConfigureAwait(false);
                lock (_dialling)
                    foreach (var handle in result.Where(r => r.Value).Select(r => r.Key.DeviceHandle))
                    {
                        _connected.Add(handle);
                        _disconnected.Remove(handle);
                    }
                foreach (var failed in result.Where(r => !r.Value))
                    Console.WriteLine($"DeviceConnectionWatcher: connecting to {failed.Key.DeviceHandle:x} failed");
            }
            catch (Exception e)
            {
                Console.WriteLine("DeviceConnectionWatcher: connection request failed: " + e.Message);
            }
            finally
            {
                lock (_dialling)
                    devices.ForEach(d => _dialling.Remove(d.DeviceHandle));
            }
        }
    }
}
