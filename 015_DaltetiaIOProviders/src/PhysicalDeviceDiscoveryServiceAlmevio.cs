/*
 * Discovers network audio devices through an AlmeVio instance, matches each arrival against an OEM
 * model catalogue, and connects to devices on request. Start creates the AlmeVio object and
 * listens to its DiscoveredDevices collection. Additions become DiscoveredAlmevioDevice entries,
 * stored per device handle and then per arrival key. Removals mark entries as last seen and raise
 * DeviceFound or DeviceLost. RequestConnection dials each requested handle once, in parallel, and
 * keeps at most one AlmevioConnection per handle in _physicalConnections; a disconnect, Close and
 * Dispose release connections and drop the handle's entries. Start must run first, because it sets
 * the log event that ConnectToDevice publishes to and the catalogue that AddDiscoveredDevice
 * reads.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Newtonsoft.Json;
using Almevio.NET;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Principal;

using Daltetia.IO.Providers.Properties;
using Prism.Events;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Exported through MEF as an IDeviceDiscoveryService with a shared creation policy, so
    /// importers in one container receive the same instance and its state.
    /// </summary>
    [DeviceDiscoveryServiceMetaData("garsanix.physical.device.discovery.retail.almevio", false)]
    [Export(typeof(IDeviceDiscoveryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PhysicalDeviceDiscoveryServiceAlmevio : IDeviceDiscoveryService, IDeviceAdapterChoice, IArrivalSiblings, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private Almevio.NET.AlmeVio _almeVio;
        /// <summary>
        /// At most one connection per device handle. An entry is added only after Connect succeeds
        /// and is removed by the disconnect handler, Close or Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<uint, AlmevioConnection> _physicalConnections;
        private const int ConnectionTimePeriod = 8000;

        /// <summary>
        /// These three events start with an empty handler, so they are raised without a null check;
        /// the other events are raised with ?.Invoke.
        /// </summary>
        public event EventHandler<DeviceConnectedEventArgs> DeviceConnected = delegate { };
        public event EventHandler Started = delegate { };
        public event EventHandler Stopped = delegate { };

        // DiscoveredDevicesDict keyed by deviceHandle, then by per-adapter-binding arrival key.
        private readonly ConcurrentDictionary<uint, ConcurrentDictionary<string, DiscoveredAlmevioDevice>> _discoveredDevicesDict
            = new ConcurrentDictionary<uint, ConcurrentDictionary<string, DiscoveredAlmevioDevice>>();

        // Guards updates of the nested per-device dictionaries.
        private readonly object _discoveredLock = new object();

        // Chosen arrival key per deviceHandle.
        private readonly ConcurrentDictionary<uint, string> _chosenAdapter
            = new ConcurrentDictionary<uint, string>();

        private Daltetia.Branding.IOemBrandingInfoProvider _brandInfoProvider;
        /// <summary>
        /// Model catalogue read from the branding provider; AddDiscoveredDevice matches arrivals
        /// against it by model number.
        /// </summary>
        private List<IOemInfo> _oemInfo;
        private bool _isDisposed = false;

        private InsertInfoEvent _logInfoEvent;

        [ImportingConstructor]
        public PhysicalDeviceDiscoveryServiceAlmevio(Daltetia.Branding.IOemBrandingInfoProvider brandInfoProvider,
           IEventAggregator eventAggregator)
        {
            this._brandInfoProvider = brandInfoProvider;
            this._eventAggregator = eventAggregator;
            this._physicalConnections = new ConcurrentDictionary<uint, AlmevioConnection>();
        }

        public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;
        public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Flattens every binding entry of every handle into a new list, including entries already
        /// marked LastSeen; later additions or removals do not change the returned collection.
        /// </summary>
        public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices() =>
            new(_discoveredDevicesDict.Values.SelectMany(entries => entries.Values)
                .Cast<IDeviceDiscoveredInfo>().ToList());

        // NIC addresses of the other active adapter bindings a device has been seen on, excluding this entry's own networks.
        public IReadOnlyList<IPAddress> OtherArrivalAdapters(DiscoveredAlmevioDevice entry)
        {
            // Returns an empty list when the handle has no entries, for example after Close
            // removed them.
            if (!_discoveredDevicesDict.TryGetValue(entry.DeviceHandle, out var byBinding))
                return Array.Empty<IPAddress>();
            var own = entry.GetObservedNetwork();
            // Example: a device seen on bindings A, B and C, where C is marked LastSeen. For entry
            // A only B's NIC address is returned, and only if B's network is known and that
            // address is not already among A's own.
            return byBinding.Values
                .Where(e => !ReferenceEquals(e, entry) && !e.LastSeen.HasValue)
                .Select(e => e.GetObservedNetwork())
                .Where(o => o.IsKnown && !own.Contains(o.NicAddress))
                .Select(o => o.NicAddress)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// False when no adapter has been chosen for the handle, or when the choice names a
        /// different arrival key.
        /// </summary>
        public bool IsChosenAdapter(DiscoveredAlmevioDevice entry) =>
            _chosenAdapter.TryGetValue(entry.DeviceHandle, out var arrivalKey) && arrivalKey == entry.ArrivalKey;

        public void ChooseAdapter(IDeviceDiscoveredInfo entry)
        {
            // Entries from other discovery services are ignored; a later choice for the same
            // handle replaces the earlier one.
            if (entry is not DiscoveredAlmevioDevice entryAlmevio)
                return;
            _chosenAdapter[entryAlmevio.DeviceHandle] = entryAlmevio.ArrivalKey;
        }

        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        public void Start()
        {
            // _logInfoEvent is set here and used later by ConnectToDevice, so connections need a
            // prior Start.
            this._logInfoEvent = _eventAggregator.GetEvent<InsertInfoEvent>();

            this._oemInfo = _brandInfoProvider?.Fetch().ToList() ?? this._oemInfo;
            // The catalogue is fetched on the first Start and the provider reference is cleared;
            // later Starts reuse the catalogue already read.
            this._brandInfoProvider = null;

            this.IsRunning = true;

            var detailsFormatter = new LoggingProviderReportFormatter();
            StringBuilder report = detailsFormatter.Build();

            // The formatter's report is published to the info log on every Start.
            this._logInfoEvent.Publish(new LogInformation()
            {
                Title = Resources.String26,
                Details = report.ToString()
            });

            AlmeVio.DisableGarsanixLog();

            this._almeVio = new AlmeVio();

            INotifyCollectionChanged iNcc = this._almeVio.DiscoveredDevices;
            // The subscription is made before _almeVio.Start so that no arrival is raised before
            // the handler is attached.
            iNcc.CollectionChanged += this.AlmeVio_DiscoveredDevices_CollectionChanged;

            this._almeVio.Start();

            // Started is raised after _almeVio.Start returns, so listeners already see IsRunning
            // as true.
            Started(this, EventArgs.Empty);
        }

        private void AlmeVio_DiscoveredDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset action carries neither NewItems nor OldItems, so both lists come out empty
            // and nothing changes here.
            List<IDeviceConnectionDetails> newConnectionDetails = e.NewItems == null
                ? new List<IDeviceConnectionDetails>()
                : e.NewItems.OfType<IDeviceConnectionDetails>().ToList();

            // Additions are processed before removals. For a Replace, the new details are passed
            // on so UpdateLastSeenTime can tell a binding that was re-added from one that left.
            newConnectionDetails.ForEach(AddDiscoveredDevice);

            List<IDeviceConnectionDetails> oldConnectionDetails = e.OldItems == null
                ? new List<IDeviceConnectionDetails>()
                : e.OldItems.OfType<IDeviceConnectionDetails>().ToList();

            oldConnectionDetails.ForEach(old => UpdateLastSeenTime(old, newConnectionDetails));
        }

        /// <summary>
        /// Marks the binding that left as last seen. If another active binding of the device remains, the gone
        /// binding is dropped and the surviving one is announced as found; otherwise the device is reported lost.
        /// </summary>
        private void UpdateLastSeenTime(IDeviceConnectionDetails deviceConnectionDetails,
            IReadOnlyCollection<IDeviceConnectionDetails> justAdded)
        {
            DiscoveredAlmevioDevice gone;
            DiscoveredAlmevioDevice foundAfterRemoval;
            lock (_discoveredLock)
            {
                // A removal for a handle that has no entries, for example after Close, is ignored.
                if (!_discoveredDevicesDict.TryGetValue((uint)deviceConnectionDetails.GarsanixHandle,
                    out var byBinding))
                    return;
                // the exact ConnectionDetails instance that left; otherwise the entry under the same arrival key
                gone = byBinding.Values.FirstOrDefault(d => d.ConnectionDetails == deviceConnectionDetails)
                    ?? (byBinding.TryGetValue(DiscoveredAlmevioDevice.ArrivalKeyOf(deviceConnectionDetails),
                            out var sameAdapter)
                        // guard: a binding re-added in this same change is not the one that left
                        && !justAdded.Any(added => ReferenceEquals(added, sameAdapter.ConnectionDetails))
                        ? sameAdapter
                        : null);
                // Example for a Replace of binding K: AddDiscoveredDevice has already stored the
                // new entry under K, so the old details match no entry. The fallback then finds
                // the new entry, whose details are in justAdded, so gone is null and nothing is
                // marked.
                if (gone is null)
                    return;
                // The entry keeps its place with LastSeen set. DiscoveredDevices still lists it,
                // OtherArrivalAdapters and CurrentEntry treat it as inactive, and the next
                // CreateDiscoveredDevice for the handle drops it.
                gone.LastSeen = DateTime.Now;
                // if another active binding survived, drop the gone one and announce the survivor;
                // otherwise the device is gone from every observed network
                foundAfterRemoval = byBinding.Values.FirstOrDefault(d => !ReferenceEquals(d, gone) && !d.LastSeen.HasValue);
                // Removal goes through ICollection, so the key is removed only while it still maps
                // to gone. Example: with A and B active and B leaving, B is marked and removed and
                // DeviceFound is raised for A; if A alone leaves, A stays marked and DeviceLost is
                // raised.
                if (foundAfterRemoval is not null)
                    ((ICollection<KeyValuePair<string, DiscoveredAlmevioDevice>>)byBinding).Remove(
                        new KeyValuePair<string, DiscoveredAlmevioDevice>(gone.ArrivalKey, gone));
            }
            // The events are raised after the lock is released, so handlers run without holding
            // _discoveredLock.
            if (foundAfterRemoval is not null)
                DeviceFound?.Invoke(this, foundAfterRemoval);
            else
                DeviceLost?.Invoke(this, gone);
        }

        /// <summary>
        /// Each check compares the reported type with one fixed value; IsDanteInstalled feeds
        /// DeviceInfo in AddDiscoveredDevice.
        /// </summary>
        public bool IsDanteInstalled(short lindexType) => lindexType == 1;
        public bool IsAes67Installed(short lindexType) => lindexType == 2;
        public bool IsDanteExInstalled(short lindexType) => lindexType == 3;

        private void AddDiscoveredDevice(IDeviceConnectionDetails deviceConnDetails)
        {
            var supportModels = new List<ISupportedDeviceModel>();

            // Collects every supported model from every OEM whose model number matches, so a
            // number listed by two OEMs yields two candidates.
            this._oemInfo.ForEach(oem => supportModels.AddRange(oem.SupportedModels.Where(m => m.ModelNumber == deviceConnDetails.ModelNumber)));

            // An unmatched model is still reported. An error is logged and the entry is created as
            // unresolvable, with a placeholder model name that lists the OEM names searched and
            // with no architecture or channel counts.
            if (!supportModels.Any())
            {
                string modelNames = string.Join(", ", _oemInfo.Select(o => o.OemName));

                string unknownModelName = $"Unknown model {deviceConnDetails.ModelNumber} (not found for OEM(s): {modelNames})";

                _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
                {
                    Title = "Failed to resolve model",
                    Details = $"No supported model found for model number {deviceConnDetails.ModelNumber} oem info loaded {this._oemInfo.Count} entries, {this._oemInfo.Sum(a => a?.SupportedModels?.Count() ?? 0)} supported models in total",
                });

                var deviceInfo = new DeviceInfo
                {
                    ModelNo = deviceConnDetails.ModelNumber,
                    FirmwareVersion = deviceConnDetails.FirmwareVersion,
                    InterfaceNo = deviceConnDetails.InterfaceVersion,
                    ReportedInterfaceNo = deviceConnDetails.InterfaceVersion,
                    DeviceName = deviceConnDetails.DeviceName.Trim(),
                    OemModelName = unknownModelName,
                    DeviceHandle = (uint)deviceConnDetails.GarsanixHandle,
                };

                CreateDiscoveredDevice(deviceConnDetails, deviceInfo, isUnResolvable: true);
                return;
            }

            // A model name reported by the device wins; a blank one falls back to the first
            // matching catalogue model.
            var oemModelName = string.IsNullOrWhiteSpace(deviceConnDetails.ModelName)
                ? supportModels.First().ModelName
                : deviceConnDetails.ModelName;

            // Anonymous types compare by value, so candidates that share architecture and channel
            // counts collapse to one; when candidates differ, the first in catalogue order is
            // used.
            var architectures = supportModels.Select(i => new { i.Architecture, i.Inputs, i.Outputs }).Distinct();

            var architecture = architectures.FirstOrDefault();

            // Without an architecture the arrival is logged and dropped: no entry is created and
            // DeviceFound is not raised.
            if (architecture is null)
            {
                _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
                {
                    Title = "Failed to resolve model",
                    Details = $"No supported model found for model number {deviceConnDetails.ModelNumber} oem info loaded {this._oemInfo.Count} entries, {this._oemInfo.Sum(a => a?.SupportedModels?.Count() ?? 0)} supported models in total",
                });
                return;
            }

            var deviceInfoGood = new DeviceInfo
            {
                ModelNo = deviceConnDetails.ModelNumber,
                FirmwareVersion = deviceConnDetails.FirmwareVersion,
                InterfaceNo = deviceConnDetails.InterfaceVersion,
                ReportedInterfaceNo = deviceConnDetails.InterfaceVersion,
                DeviceName = deviceConnDetails.DeviceName.Trim(),
                OemModelName = oemModelName,
                DeviceHandle = (uint)deviceConnDetails.GarsanixHandle,
                IsDanteInstalled = IsDanteInstalled((short)deviceConnDetails.LindexType),
                Architecture = architecture.Architecture,
                InputChannelCount = architecture.Inputs,
                OutputChannelCount = architecture.Outputs
            };

            CreateDiscoveredDevice(deviceConnDetails, deviceInfoGood, isUnResolvable: false);
        }

        private void CreateDiscoveredDevice(IDeviceConnectionDetails deviceConnDetails,
            DeviceInfo deviceInfo, bool isUnResolvable)
        {
            // Siblings gives the entry this service as its IArrivalSiblings. new IPAddress throws
            // for a byte array that is not 4 or 16 bytes long, which stops the arrival before it
            // is stored.
            var discoveredDeviceAlmevio = new DiscoveredAlmevioDevice
            {
                InterfaceVersion = (short)deviceConnDetails.InterfaceVersion,
                DeviceInfo = deviceInfo,
                LocalIpAddress = new IPAddress(deviceConnDetails.DeviceIpAddressBytes),
                Port = deviceConnDetails.PortNumber,
                ConnectionDetails = deviceConnDetails,
                IsUnresolvable = isUnResolvable,
                Siblings = this,
            };

            lock (_discoveredLock)
            {
                // The lock makes the purge and the insert atomic with respect to
                // UpdateLastSeenTime for the same handle.
                var byBinding = this._discoveredDevicesDict.GetOrAdd(discoveredDeviceAlmevio.DeviceHandle, _ => new ConcurrentDictionary<string, DiscoveredAlmevioDevice>());
                // Drop bindings already marked as gone before adding the new one.
                foreach (var other in byBinding.Where(kv => kv.Value.LastSeen.HasValue).ToList())
                    ((ICollection<KeyValuePair<string, DiscoveredAlmevioDevice>>)byBinding).Remove(other);
                // A new arrival under an existing arrival key replaces that entry.
                byBinding[discoveredDeviceAlmevio.ArrivalKey] = discoveredDeviceAlmevio;
            }

            // DeviceFound is raised for every stored arrival, resolved or not, after the lock is
            // released.
            DeviceFound?.Invoke(this, discoveredDeviceAlmevio);
        }

        public void Stop()
        {
            // Stop leaves discovered entries and open connections in place; Close or Dispose
            // releases them.
            this._almeVio.Stop();
            this.IsRunning = false;
            Stopped(this, EventArgs.Empty);
        }

        private void NetNodeConnectedChanged(object sender, DeviceDisconnectedEventArgs args)
        {
             // Subscribers hear of the disconnect before the connection is removed and disposed.
             DeviceDisconnected?.Invoke(sender, args);

            // only the connection currently registered under the handle is removed and disposed
            if (sender is AlmevioConnection almevioConnection)
            {
                // Example: if handle 0x10 was dialled again and now maps to a newer connection, a
                // disconnect from the older one removes nothing and is only logged.
                if (!((ICollection<KeyValuePair<uint, AlmevioConnection>>)_physicalConnections).Remove(
                    new KeyValuePair<uint, AlmevioConnection>(args.DeviceHandle, almevioConnection)))
                {
                    Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.NetNodeConnectedChanged : ignoring disconnect of {args.DeviceHandle:X} " +
                        $"from a connection that is no longer current ({almevioConnection.CreationTime():x})");
                    return;
                }
                Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.CloseStreams : closing stream {args.DeviceHandle:X} {almevioConnection.CreationTime():x}...");
                almevioConnection.Dispose();
                // All binding entries of the handle are dropped without raising DeviceLost.
                _discoveredDevicesDict.TryRemove(args.DeviceHandle, out _);
            }
            else
                this.Close(args.DeviceHandle);
        }

        private async Task<bool> TryConnectToDevice(DiscoveredAlmevioDevice discoveredDeviceAlmevio)
        {
            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} {DateTime.UtcNow}");
            try
            {
                await ConnectToDevice(discoveredDeviceAlmevio).ConfigureAwait(false);
                return true;
            }
            catch(ExternalException e)
            {
                // ExternalException is the base of COM and SEH errors from native code. Both
                // handlers log to the console and the error event and return false, so one
                // device's failure does not fail the whole RequestConnection.
                Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} ExternalException: {e.Message}");
                _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
                {
                    Title = $"External exception connecting to {discoveredDeviceAlmevio.DeviceHandle:x} at {discoveredDeviceAlmevio.LocalIpAddress}",
                    Details = e.Message,
                });
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} {ex.GetType().Name}: {ex.Message}");
                _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation()
                {
                    Title = $"Exception connecting to {discoveredDeviceAlmevio.DeviceHandle:x} at {discoveredDeviceAlmevio.LocalIpAddress}",
                    Details = ex.Message,
                });
                return false;
            }
        }

        private async Task ConnectToDevice(DiscoveredAlmevioDevice discoveredDeviceAlmevio)
        {
            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x} {DateTime.UtcNow}");

            // The dictionary key is the native handle from the connection details, cast to uint.
            uint deviceKey = (uint)discoveredDeviceAlmevio.ConnectionDetails.GarsanixHandle;
            var newConnection = new AlmevioConnection(discoveredDeviceAlmevio.ConnectionDetails, discoveredDeviceAlmevio.DeviceInfo);
            // The handler is attached before Connect, so a disconnect during the attempt reaches
            // NetNodeConnectedChanged; each path that discards a connection detaches the handler
            // before disposing it.
            newConnection.DeviceDisconnected += NetNodeConnectedChanged;

            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} connecting....");

            var detailsFormatter = new LoggingProviderReportFormatter();
            StringBuilder report = detailsFormatter.Build();

            this._logInfoEvent.Publish(new LogInformation()
            {
                Title = Resources.TraceTitle,
                Details = report.ToString()
            });

            // A connection still stored under the handle is closed before the dial: the new one
            // would share its link, and storing the new one would leave it open.
            if (_physicalConnections.TryRemove(deviceKey, out var replaced))
            {
                // Detaching before Dispose keeps the old connection from raising
                // DeviceDisconnected through this service.
                replaced.DeviceDisconnected -= NetNodeConnectedChanged;
                replaced.Dispose();
            }

            try
            {
                await newConnection.Connect().ConfigureAwait(false);
            }
            catch
            {
                ((ICollection<KeyValuePair<uint, AlmevioConnection>>)_physicalConnections).Remove(
                    new KeyValuePair<uint, AlmevioConnection>(deviceKey, newConnection));
                // On failure the new connection is detached and disposed, and the exception is
                // rethrown for TryConnectToDevice to log. The pair removal changes the dictionary
                // only if the handle maps to this connection.
                newConnection.DeviceDisconnected -= NetNodeConnectedChanged;
                newConnection.Dispose();
                throw;
            }

            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} connected");
            // The connection is registered only after Connect succeeds. A failed attempt is never
            // left in _physicalConnections.
            // A connection it replaces is released.
            AlmevioConnection replacedConnection = null;
            // Another dial for the same handle may have registered in the meantime. AddOrUpdate
            // keeps the newest connection and captures the one it displaced; its update delegate
            // can run more than once under contention, so replacedConnection holds the value from
            // the last run.
            _physicalConnections.AddOrUpdate(deviceKey, newConnection, (_, existing) =>
            {
                replacedConnection = existing;
                return newConnection;
            });
            if (replacedConnection is not null && !ReferenceEquals(replacedConnection, newConnection))
            {
                replacedConnection.DeviceDisconnected -= NetNodeConnectedChanged;
                replacedConnection.Dispose();
            }
            // DeviceConnected carries the new connection and is raised only after that connection
            // is registered.
            DeviceConnected(this, new DeviceConnectedEventArgs(newConnection));
            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} DeviceConnected invoked");
        }

        public void Dispose()
        {
            // Repeated calls return at once.
            if (_isDisposed)
                return;
            _isDisposed = true;

            if (this._almeVio is not null)
            {
                INotifyCollectionChanged discoveredDevices = this._almeVio.DiscoveredDevices;
                if (discoveredDevices is not null)
                {
                    discoveredDevices.CollectionChanged -= this.AlmeVio_DiscoveredDevices_CollectionChanged;
                }

                this._almeVio.Stop();
            }
            
            // Connections are disposed after AlmeVio stops, and each is detached first so its
            // disposal cannot reach NetNodeConnectedChanged.
            foreach (var conn in _physicalConnections.Values)
            {
                conn.DeviceDisconnected -= NetNodeConnectedChanged;
                conn.Dispose();
            }

            _physicalConnections.Clear();
            // Discovered entries are cleared without raising DeviceLost.
            _discoveredDevicesDict.Clear();
        }

        public async Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect)
        {
            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.RequestConnection {devicesToConnect.Count()}");

            // One entry per device handle, so each device is connected only once.
            var connectableDevicesAlmevio = devicesToConnect
                .OfType<DiscoveredAlmevioDevice>()
                .GroupBy(d => d.DeviceHandle)
                .Select(g => g.First())
                .ToList();

            // Holds one task per device. Parallel.ForEach only starts the tasks; the dialling
            // itself runs inside Task.Run.
            var connectionTasks = new ConcurrentDictionary<IDeviceInfo, Task<bool>>();

            Parallel.ForEach(connectableDevicesAlmevio, device =>
            {
                // CurrentEntry swaps in the latest active entry for the same handle and arrival
                // key, but the result keeps the caller's instance as its key.
                connectionTasks[device] = Task.Run(() => TryConnectToDevice(CurrentEntry(device)));
            });

            await Task.WhenAll(connectionTasks.Values.ToArray()).ConfigureAwait(false);

            // Every task has finished after WhenAll, and TryConnectToDevice turns exceptions into
            // false, so Result does not block. Devices that are not DiscoveredAlmevioDevice, and
            // duplicates of a handle, get no entry.
            return connectionTasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
        }

        // The current active entry for this device's binding, falling back to the given one.
        private DiscoveredAlmevioDevice CurrentEntry(DiscoveredAlmevioDevice device)
        {
            // Example: the caller holds an entry whose binding was announced again, so the entry
            // now stored under that key is returned. If the key is gone or its entry is marked
            // LastSeen, the caller's entry is dialled as given.
            if (!_discoveredDevicesDict.TryGetValue(device.DeviceHandle, out var byBinding)
                || !byBinding.TryGetValue(device.ArrivalKey, out var entry)
                || entry.LastSeen.HasValue)
                return device;
            return entry;
        }

        public void Close(uint deviceHandle)
        {
            var utcNow = DateTime.UtcNow;
            Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.CloseStreams : removing physical connection {deviceHandle:X}...");
            // Removes any connection stored under the handle, current or not, and then all
            // discovered entries, raising no events; a handle with neither is a no-op apart from
            // the log line.
            if (_physicalConnections.TryRemove(deviceHandle, out var existingItem))
            {
                Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.CloseStreams : closing stream {deviceHandle:X} {existingItem.CreationTime():x}...");
                existingItem.Dispose();
            }
               _discoveredDevicesDict.TryRemove(deviceHandle, out _);
        }
    }
}
