/*
 * Creates and tracks simulated devices when the event aggregator asks for them, and reports them
 * through the supervisor-provider events. Start subscribes to the create, create-in-rack and
 * remove events. Each create request is queued as work that builds a device model layout, joins
 * value limits onto its entities, initialises and binds a VirtualDevice export, stores it under a
 * descending handle and raises NewDeviceFound. A device's Terminated event, or a remove request,
 * reaches RemoveDevice, which drops the device, disposes its export and raises TerminateDevice.
 * Dispose unsubscribes, disposes the queue and releases every export still held.
 */
namespace Daltetia.IO.Virtual.Providers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Host.Infrastructure;
    using Host.Infrastructure.Events;
    using Host.Infrastructure.Providers;
    using Branding;
    using Data;
    using Diagnostics;
    using Prism.Events;

    /// <summary>
    ///   Manages a collection of virtual devices and their connections.
    /// </summary>
    [Export(typeof(IDeviceSupervisorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DeviceSupervisorProviderMetaData("virtual.device.supervisor.1", true)]
    internal sealed class VirtualDeviceSupervisorProvider : IDeviceSupervisorProvider, IDisposable
    {
        private readonly ExportFactory<IAppendDeviceInfoToExceptionDataProvider> _appendDeviceInfoFactory;
        private readonly ExportFactory<VirtualDevice> _deviceFactory;
        private readonly IDeviceModelLayoutBindingProvider _binder;
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;
        private readonly ExportFactory<IDeviceModelFactory> _dataModelFactory;
        private readonly IOemComponentNamesProvider _componentNameProvider;
        /// <summary>
        /// Guards the pairing of _devices and _deviceExports, so that adding or removing a device
        /// updates both maps as one step.
        /// </summary>
        private readonly object _addRemoveLock = new object();
        /// <summary>
        /// Live devices keyed by their handle, which is the same key used in _deviceExports;
        /// DevicesCopy and AnyDevices read from this map.
        /// </summary>
        private readonly ConcurrentDictionary<uint, IDevice> _devices;

        /// <summary>
        /// Holds the export lifetime context that owns each device, so that disposing it on removal
        /// or Dispose releases the VirtualDevice part.
        /// </summary>
        private readonly ConcurrentDictionary<uint, ExportLifetimeContext<VirtualDevice>> _deviceExports;

        /// <summary>
        /// Lets Stop return without unsubscribing when Start has not run.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Taken and then decremented for each device built, so the first device gets 2147483647
        /// and the next gets 2147483646.
        /// </summary>
        private uint _deviceHandleCount; // Start upper range of handles reserved for virtual devices.
        /// <summary>
        /// Create requests run as work items on this queue rather than on the thread that published
        /// the aggregator event.
        /// </summary>
        private readonly OnDemandBlockingCollection _queue;
        private bool _disposed;

        /// <summary>Initialises a new instance of the <see cref="VirtualDeviceSupervisorProvider" /> class.</summary>
        [ImportingConstructor]
        public VirtualDeviceSupervisorProvider(
            ExportFactory<VirtualDevice> deviceFactory,
            IDeviceModelLayoutBindingProvider binder,
            IEventAggregator eventAggregator,
            IOemComponentNamesProvider componentNameProvider,
            ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider,
            ExportFactory<IDeviceModelFactory> dataModelFactory,
            ExportFactory<IAppendDeviceInfoToExceptionDataProvider> appendDeviceInfoFactory)
        {
            _appendDeviceInfoFactory = appendDeviceInfoFactory;

            _deviceFactory = deviceFactory;
            _binder = binder;
            _eventAggregator = eventAggregator;
            _initializerProvider = initializerProvider;
            _dataModelFactory = dataModelFactory;
            _devices = new ConcurrentDictionary<uint, IDevice>();
            _deviceExports = new ConcurrentDictionary<uint, ExportLifetimeContext<VirtualDevice>>();
            // Handles count down from int.MaxValue, so the values handed out stay at the top of
            // the uint range.
            _deviceHandleCount = int.MaxValue;

            _queue = new OnDemandBlockingCollection("VirtualDeviceSupervisorProvider", 10000);
            _componentNameProvider = componentNameProvider;
        }

        /// <summary>
        ///   Gets a snapshot copy of the list of all discovered devices.
        /// </summary>
        /// <remarks>Consider using <see cref="AnyDevices" /> if only needing
        ///          to check whether any device has been discovered.</remarks>
        public List<IDevice> DevicesCopy
        {
            // ToList copies the values, so callers may change or enumerate the returned list while
            // devices are added or removed.
            get { return _devices.Values.ToList(); }
        }

        /// <summary>
        ///   Gets a value indicating whether at least one device has been found.
        /// </summary>
        public bool AnyDevices { get { return _devices.Any(); } }

        /// <summary>
        ///   Notifies intrested parties that a new device has been found.
        /// </summary>
        public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;

        /// <summary>
        ///   Notifies intrested parties that a new fallback device has been found.
        /// </summary>
        public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;

        /// <summary>
        ///   Notifies intrested parties that the connection has been rejected.
        /// </summary>
        public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;

        /// <summary>
        ///   Notifies intrested parties that the firmware needs to be updated.
        /// </summary>
        public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;

        /// <summary>
        ///   Notifies intrested parties that a device is no longer responsive.
        /// </summary>
        public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;

        /// <summary>
        ///   Starts the virtual device supervisor.
        /// </summary>
        public void Start()
        {
            // These three subscriptions are the only entry points for aggregator requests, and
            // Stop and Dispose undo them with the same handlers.
            _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Subscribe(AddDevice);
            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Subscribe(AddRackedDevice);
            _eventAggregator.GetEvent<RemoveVirtualDeviceEvent>().Subscribe(RemoveDevice);
            _isRunning = true;
        }

        /// <summary>
        ///   Queues the request to add a rack-aware virtual device.
        /// </summary>
        private void AddRackedDevice(NewRackedVirtualDeviceInfo info)
        {
            // Device creation is deferred to the queue, so this handler returns before the device
            // exists.
            _queue.AddItem(
                () =>
                {
                    // A null result means the layout failed to build and ConnectionRejected has
                    // already been raised, so nothing more is done.
                    var device = CreateRackedDevice(info);
                    if (device == null)
                        return;

                    // Hooks termination to RemoveDevice before OnReady and NewDeviceFound, so that
                    // a device terminating later is removed from the maps and reported through
                    // TerminateDevice.
                    device.Terminated += (s, e) => RemoveDevice((IDevice)s);
                    device.OnReady();
                    NewDeviceFound?.Invoke(this, new NewDeviceFoundEventArgs(device));
                });
        }

        /// <summary>Builds a virtual device from the supplied rack-aware
        ///          discovery info.</summary>
        private VirtualDevice CreateRackedDevice(NewRackedVirtualDeviceInfo info)
        {
            IDeviceModelLayout deviceModelLayout;
            try
            {
                IEnumerable<EntityLegalRange> valueLimits;
                // Both factory exports are disposed at the end of this block, so anything that
                // needs them, including the value limits, must be read inside it.
                using (var dataModelFactory = _dataModelFactory.CreateExport())
                using (var initializerProvider = _initializerProvider.CreateExport())
                {
                    deviceModelLayout = dataModelFactory.Value.Create(info.ModelNo, info.InterfaceNo, info.IsDanteInstalled);
                    initializerProvider.Value.Parse(info.ModelNo, info.InterfaceNo, deviceModelLayout.AllEntities);
                    // ToList materialises the limits while the factory export is still alive,
                    // before the join below uses them.
                    valueLimits = dataModelFactory.Value.FetchEntityValueLimits(info.ModelNo, info.InterfaceNo).ToList();
                }

                // This inner join matches entities to limits on the pair of object number and
                // method number. Entities without a match keep their current constraint, and if
                // two limits share a key, the later one assigned wins.
                deviceModelLayout.AllEntities
                                 .Join(
                                     valueLimits,
                                     v => new { v.ObjectNumber, v.MethodNumber },
                                     limit => new { limit.ObjectNumber, limit.MethodNumber },
                                     (v, limit) => new { entity = v, constraint = limit })
                                 .ToList()
                                 .ForEach(j => j.entity.Contraints = j.constraint);
                // Any exception thrown from layout creation up to here is turned into a
                // ConnectionRejected event and a null result, so the caller does not see it.
                deviceModelLayout.DeviceName.Value = info.DeviceName;

                // Session files saved before rack-position support
                // have blank RackPosition / RackLocation.  Empty
                // fields are treated as "unknown" so they do not
                // conflict with another device sharing the same
                // mode.
                if (deviceModelLayout.RackPosition != null)
                {
                    // A missing rack position or location in the request becomes an empty string
                    // on the layout, but only when the layout has that entity.
                    deviceModelLayout.RackPosition.Value = info?.RackPosition ?? string.Empty;
                }

                if (deviceModelLayout.RackLocation != null)
                {
                    deviceModelLayout.RackLocation.Value = info?.RackLocation ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                // FirmwareVersion is reported as 0 because no device exists yet at this point.
                var ev = new ConnectionRejectedEventArgs
                {
                    Title = "An exception occurred attempting to connect with virtual device.  " +
                            "Check XML resources representing device model.",
                    DeviceInterfaceNo = info.InterfaceNo,
                    ModelNo = info.ModelNo,
                    FirmwareVersion = 0,
                    Exception = ex
                };
                OnConnectionRejected(ev);
                return null;
            }

            // A factory that returns no layout without throwing ends creation silently, with no
            // rejection event.
            if (deviceModelLayout == null)
                return null;

            // IsAuthenticated is set to true and FirmwareVersion to int.MinValue directly, because
            // there is no real hardware to query for them.
            var deviceInfo = new VirtualDeviceDeviceInfo
            {
                OemBrandId = info.OemBrandId,
                OemBrandName = info.OemBrandName,
                DeviceHandle = _deviceHandleCount--,
                ModelNo = info.ModelNo,
                InterfaceNo = info.InterfaceNo,
                FirmwareVersion = int.MinValue,
                DeviceName = info.DeviceName,
                OemModelName = info.OemModelName,
                Architecture = ResolveArchitecture(info.ModelNo, info.Architecture, info.OemModelName),
                InputChannelCount = info.InputChannelCount,
                OutputChannelCount = info.OutputChannelCount,
                IsDanteInstalled = info.IsDanteInstalled,
                IsAuthenticated = true,
                RackLocation = info.RackLocation,
                RackPosition = info.RackPosition
            };

            // Each device gets its own export, and the context is kept in _deviceExports until the
            // device is removed.
            var exportLifetimeContext = _deviceFactory.CreateExport();

            var device = exportLifetimeContext.Value;
            device.Init(deviceModelLayout, deviceInfo);
            device.DeviceId = Guid.NewGuid();
            device.Connection = new VirtualConnection(deviceInfo);
            // Binding happens after Init, DeviceId and Connection are set, and before the device
            // is published in _devices.
            _binder.BindDevice(device, deviceModelLayout);

            // If the handle is already present, the new export is disposed, nothing is stored and
            // the exception propagates out of the queued work item.
            lock (_addRemoveLock)
            {
                if (_devices.TryAdd(device.DeviceInfo.DeviceHandle, device) == false)
                {
                    exportLifetimeContext.Dispose();
                    throw new Exception(
                        $"Unable to remove virtual device from the list of devices. " +
                        $"[Device: {device}]");
                }
                // Stored only after TryAdd succeeds, so every entry in _deviceExports has a
                // matching device.
                _deviceExports[device.DeviceInfo.DeviceHandle] = exportLifetimeContext;
            }

            return device;
        }

        /// <summary>Resolves the device architecture from the device's
        ///          model number, falling back to the supplied value when
        ///          the model number is unrecognised.  When the model number
        ///          disagrees with the supplied value a warning is recorded,
        ///          since the wrong value is a symptom of a bad branding row
        ///          and otherwise silently masks the cause.</summary>
        private DeviceArchitecture ResolveArchitecture(
            int modelNo,
            DeviceArchitecture supplied,
            string oemModelName)
        {
            DeviceArchitecture resolved;
            // A model number the resolver does not recognise leaves the supplied architecture in
            // force, and no warning is published.
            if (!DeviceArchitectureResolver.TryResolve(modelNo, out resolved))
            {
                return supplied;
            }

            // A warning is published only when the model number gives a known architecture that
            // differs from the supplied one; the resolved value is returned either way.
            if (resolved != supplied)
            {
                var insertWarningEvent = _eventAggregator.GetEvent<InsertWarningEvent>();
                var info = new LogInformation
                           {
                               Title = "Virtual device architecture corrected from its model number",
                               Details =
                                   $"{oemModelName} [Model:{modelNo}] was supplied as {supplied} but the " +
                                   $"model number resolves to {resolved}, so the device was created as that. " +
                                   "The wrong value came from the branding table row for this device's " +
                                   "brand and model, or from session or rack data saved for this device."
                           };
                insertWarningEvent.Publish(info);
            }

            return resolved;
        }

        /// <summary>
        ///   Stops the virtual device supervisor.
        /// </summary>
        public void Stop()
        {
            // Calling Stop twice, or before Start, does nothing.
            if (_isRunning == false)
                return;

            _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Unsubscribe(AddDevice);
            _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Unsubscribe(AddRackedDevice);
            _eventAggregator.GetEvent<RemoveVirtualDeviceEvent>().Unsubscribe(RemoveDevice);
            _isRunning = false;
        }

        /// <summary>
        /// Used both by the RemoveVirtualDeviceEvent subscription and by each device's Terminated
        /// handler, and keyed only on the device's handle.
        /// </summary>
        private void RemoveDevice(IDevice device)
        {
            bool removed;

            // The device and its export are removed together under the lock, while the event is
            // raised after the lock is released.
            lock (_addRemoveLock)
            {
                removed = _devices.TryRemove(device.DeviceInfo.DeviceHandle, out _);

                if (removed)
                {
                    // Disposing the export happens only when the device was actually present, so a
                    // second removal cannot dispose it twice.
                    ReleaseExport(device.DeviceInfo.DeviceHandle);
                }
            }

            if (removed)
            {
                TerminateDevice?.Invoke(this, new TerminateDeviceEventArgs(device));
            }
            else
            {
                // A device whose handle is not in _devices, for example one already removed,
                // raises an InvalidOperationException with the device's info appended under
                // "device".
                using (var appendDeviceInfoProvider = _appendDeviceInfoFactory.CreateExport())
                {
                    var ex = new InvalidOperationException(Properties.Resources.CannotRemovedFromDevicesListExceptionMsg);
                    appendDeviceInfoProvider.Value.Append(device.DeviceInfo, ex, "device");
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Does nothing when no export is stored for the handle.
        /// </summary>
        private void ReleaseExport(uint deviceHandle)
        {
            if (_deviceExports.TryRemove(deviceHandle, out var exportLifetimeContext))
            {
                exportLifetimeContext.Dispose();
            }
        }

        /// <summary>
        /// Raises ConnectionRejected to subscribers, if there are any, using the arguments built by
        /// the create methods.
        /// </summary>
        private void OnConnectionRejected(ConnectionRejectedEventArgs ev)
        {
            try
            {
                ConnectionRejected?.Invoke(this, ev);
            }
            finally
            {
            }
        }

        /// <summary>
        ///   Creates a new device based on the given <paramref name="info"/> and raises the <see cref="NewDeviceFound"/> event.
        /// </summary>
        /// <param name="info">The device information describing the device to be created.</param>
        private void AddDevice(NewVirtualDeviceInfo info)
        {
            // Same flow as AddRackedDevice: create on the queue, hook termination, mark the device
            // ready, then announce it.
            _queue.AddItem(
                () =>
                {
                    var device = CreateDevice(info);

                    if (device == null)
                        return;

                    device.Terminated += (s, e) => RemoveDevice((IDevice)s);
                    device.OnReady();
                    NewDeviceFound?.Invoke(this, new NewDeviceFoundEventArgs(device));
                });
        }

        /// <summary>
        /// Can be called directly as well as through AddDevice, but only AddDevice attaches the
        /// Terminated handler and raises NewDeviceFound.
        /// </summary>
        internal VirtualDevice CreateDevice(NewVirtualDeviceInfo info)
        {
            IDeviceModelLayout deviceModelLayout;

            try
            {
                IEnumerable<EntityLegalRange> valueLimits;
                using (var dataModelFactory = _dataModelFactory.CreateExport())
                using (var initializerProvider = _initializerProvider.CreateExport())
                {
                    deviceModelLayout = dataModelFactory.Value.Create(info.ModelNo, info.InterfaceNo, info.IsDanteInstalled);
                    initializerProvider.Value.Parse(info.ModelNo, info.InterfaceNo, deviceModelLayout.AllEntities);
                    valueLimits = dataModelFactory.Value.FetchEntityValueLimits(info.ModelNo, info.InterfaceNo).ToList();
                }

                deviceModelLayout.AllEntities
                    .Join(
                        valueLimits,
                        v => new {v.ObjectNumber, v.MethodNumber},
                        limit =>
                            new {limit.ObjectNumber, limit.MethodNumber},
                        (v, limit) => new {entity = v, constraint = limit})
                    .ToList()
                    .ForEach(j => j.entity.Contraints = j.constraint);
                deviceModelLayout.DeviceName.Value = info.DeviceName;
            }
            catch (Exception ex)
            {
                var ev = new ConnectionRejectedEventArgs
                {
                    Title = Properties.Resources.RejectedConnectionEventArgsTitle,
                    DeviceInterfaceNo = info.InterfaceNo,
                    ModelNo = info.ModelNo,
                    FirmwareVersion = 0,
                    Exception = ex
                };
                OnConnectionRejected(ev);
                return null;
            }

            // Unlike the rack-aware version, no rack location or position is copied into the
            // device info.
            var deviceInfo = new VirtualDeviceDeviceInfo
            {
                OemBrandId = info.OemBrandId,
                OemBrandName = info.OemBrandName,
                DeviceHandle = _deviceHandleCount--,
                ModelNo = info.ModelNo,
                InterfaceNo = info.InterfaceNo,
                FirmwareVersion = int.MinValue,
                DeviceName = info.DeviceName,
                OemModelName = info.OemModelName,
                Architecture = ResolveArchitecture(info.ModelNo, info.Architecture, info.OemModelName),
                InputChannelCount = info.InputChannelCount,
                OutputChannelCount = info.OutputChannelCount,
                IsDanteInstalled = info.IsDanteInstalled,
                IsAuthenticated = true
            };

            var exportLifetimeContext = _deviceFactory.CreateExport();

            var device = exportLifetimeContext.Value;
            device.Init(deviceModelLayout, deviceInfo);

            device.DeviceId = Guid.NewGuid();
            device.Connection = new VirtualConnection(deviceInfo);

            // These steps run outside the try, so their exceptions are not turned into
            // ConnectionRejected events.
            var components = _componentNameProvider.Fetch().ToList();
            // Chooses the component-name set whose OEM name matches the request's brand name,
            // ignoring case, and otherwise uses the first set; First throws if Fetch returns no
            // entries.
            var oemBrandInfo = components.FirstOrDefault(i => string.Equals(i.OemName, info.OemBrandName, StringComparison.OrdinalIgnoreCase))
                               ?? components.First();
            var oemBrandProperties = oemBrandInfo.ComponentNames.ToList();
            var deviceProperties = device.Layout.AllEntities.OfType<ComponentName>().ToList();
            // Names are copied by position up to the shorter list, so a device with four
            // ComponentName entities and a brand with three names keeps its fourth value
            // unchanged.
            for (var i = 0; i < deviceProperties.Count && i < oemBrandProperties.Count; i++)
            {
                deviceProperties[i].Value = oemBrandProperties[i].Name;
            }

            // Binds after the component names are written, so the binding sees the branded names.
            _binder.BindDevice(device, deviceModelLayout);

            lock (_addRemoveLock)
            {
                // On a duplicate handle, the export is disposed and an InvalidOperationException
                // carrying the device info is thrown out of this method.
                if (_devices.TryAdd(device.DeviceInfo.DeviceHandle, device) == false)
                {
                    exportLifetimeContext.Dispose();
                    using (var appendDeviceInfoProvider = _appendDeviceInfoFactory.CreateExport())
                    {
                        var ex = new InvalidOperationException(Properties.Resources.CannotAddToDevicesListExceptionMsg);
                        appendDeviceInfoProvider.Value.Append(device.DeviceInfo, ex, "device");
                        throw ex;
                    }
                }
                _deviceExports[device.DeviceInfo.DeviceHandle] = exportLifetimeContext;
            }

            return device;
        }

        /// <summary>
        /// Runs its cleanup only on the first call; later calls leave _disposed set and do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribes regardless of _isRunning, so disposing after Stop or without
                    // Start is allowed.
                    if (_eventAggregator != null)
                    {
                        _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Unsubscribe(AddDevice);
                        _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Unsubscribe(AddRackedDevice);
                        _eventAggregator.GetEvent<RemoveVirtualDeviceEvent>().Unsubscribe(RemoveDevice);
                    }

                    // Disposes the queue before the exports are released.
                    _queue.DisposeOf();

                    // The handles are copied first because ReleaseExport removes entries from
                    // _deviceExports during the loop.
                    foreach (var deviceHandle in _deviceExports.Keys.ToList())
                    {
                        ReleaseExport(deviceHandle);
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Always throws NotSupportedException; virtual devices are removed through RemoveDevice
        /// instead.
        /// </summary>
        public void Terminate(uint deviceHandle)
        {
            throw new NotSupportedException();
        }
    }
}
