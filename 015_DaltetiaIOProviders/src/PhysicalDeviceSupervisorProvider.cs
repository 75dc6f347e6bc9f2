/*
 * Supervises physical (non-virtual) Garsanix devices: Start attaches to one discovery service
 * chosen by its configured name, and each DeviceConnected event is run through Parse on a
 * thread-pool task. Parse applies the interface policy and the firmware rules in a fixed order. It
 * ends by creating a device, swapping a known device's connection, building a fallback or
 * firmware-update device, terminating or rejecting, and raises the matching event. Devices live in
 * _devices, keyed by device handle and guarded by _padLock, and leave it through Unregister, then
 * TerminateDevice and disposal. Closing a handle uses the discovery service assigned in Start, so
 * Start must run first.
 */
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Daltetia.Diagnostics;
using Prism.Events;
using Daltetia.Session;
using Daltetia.Security;
using Daltetia.Configuration;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Exported as one shared instance, so every importer of IDeviceSupervisorProvider sees the
    /// same device table and events.
    /// </summary>
    [Export(typeof(IDeviceSupervisorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DeviceSupervisorProviderMetaData("garsanix.physical.device.supervisor.retail.1", false)]
    internal sealed class PhysicalDeviceSupervisorProvider : IDeviceSupervisorProvider, IDisposable
    {
        private readonly IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceDiscoveryServiceMetaData>> _discoveryServices;
        private readonly IDeviceInterfacePolicy _policy;
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<IDeviceFactory> _deviceFactoryExporter;
        private readonly IModelFirmwareSupported _modelFirmwareSupported;
        private bool _isDisposed;

        private readonly object _padLock = new object();
        /// <summary>
        /// Holds one entry per device handle, whether normal, fallback or firmware-update;
        /// assigning under an existing handle replaces the entry, so the policy paths retire the
        /// old device before storing a new one.
        /// </summary>
        private readonly Dictionary<uint, ExportLifetimeContext<PhysicalGarsanixDevice>> _devices = new Dictionary<uint, ExportLifetimeContext<PhysicalGarsanixDevice>>();

        public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;
        public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;
        public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;
        public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;
        public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;

        [ImportingConstructor]
        internal PhysicalDeviceSupervisorProvider(IEventAggregator eventAggregator, ExportFactory<IDeviceFactory> deviceFactoryExporter, IModelFirmwareSupported modelFirmwareSupported, [Import("device.interface.policy")]IDeviceInterfacePolicy policy,
            [ImportMany]IEnumerable<Lazy<IDeviceDiscoveryService, IDeviceDiscoveryServiceMetaData>> discoveryServices)
        {
            _policy = policy;
            _discoveryServices = discoveryServices;
            _eventAggregator = eventAggregator;
            _deviceFactoryExporter = deviceFactoryExporter;
            _modelFirmwareSupported = modelFirmwareSupported;
            // The timer is only wired here; it first starts on the first DeviceConnected event,
            // through RestartDeviceFoundTimer.
            _deviceFoundTimer.Elapsed += OnDeviceFoundTimerElapsed;
        }

        public List<IDevice> DevicesCopy
        {
            get
            {
                lock (_padLock)
                {
                    // Copies under the lock, so callers can enumerate the result while connection
                    // tasks add or remove entries.
                    return _devices.Values.Select(i => i.Value).Cast<IDevice>().ToList();
                }
            }
        }

        public bool AnyDevices
        {
            get
            {
                lock (_padLock)
                {
                    return _devices.Any();
                }
            }
        }

        public void Start()
        {
            // Virtual discovery services are excluded; having none at all is reported as
            // ProvidersAbsent, while having some but none with the configured name is
            // ProviderNotFound.
            var nodes = _discoveryServices.Where(i => !i.Metadata.IsVirtual).ToList();
            if (!nodes.Any())
            {
                throw new DeviceSupervisorProviderException { Error = DeviceDiscoveryProviderError.ProvidersAbsent};
            }

            var service = nodes.FirstOrDefault(i => i.Metadata.Name == PhysicalDeviceDiscoverySection.Default.DiscoveryProviderName);
            if (service == null)
            {
                throw new DeviceSupervisorProviderException { Error = DeviceDiscoveryProviderError.ProviderNotFound };
            }

            // Reading Value creates the lazily imported service; the handler is attached before
            // Start so that connections raised while it starts still reach Parse.
            _discoveryService = service.Value;
            _discoveryService.DeviceConnected += DeviceFound_Strategy_1;
            
            _discoveryService.Start();
        }

        private IDeviceDiscoveryService _discoveryService;
        private void DeviceFound_Strategy_1(object sender, DeviceConnectedEventArgs e)
        {
            Console.WriteLine($"PhysicalDeviceSupervisorProvider.DeviceFound_Strategy_1 -> {e.Connection?.DeviceInfo?.DeviceHandle:x}");
                        
            // Parse runs fire-and-forget on the thread pool, so the discovery service's event is
            // not held up; anything escaping Parse, for example an exception thrown while
            // rejecting inside its own catch block, is published as an InsertExceptionEvent.
            Task.Run(async () =>
            {
                try
                {
                    await Parse(e);
                }
                catch (Exception ex)
                {
                    _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                    {
                        Title = "DeviceFound_Strategy_1 unhandled exception",
                        Exception = ex,
                    });
                }
            });
            // Runs as soon as the task is queued, before Parse finishes, so each connection event
            // pushes the device-count log back by the full interval.
            RestartDeviceFoundTimer();
        }

        /// <summary>
        /// Waits for the StartNew task, which finishes when Parse returns, and only then restarts
        /// the timer.
        /// </summary>
        private async void DeviceFound_Strategy_3(object sender, DeviceConnectedEventArgs e)
        {
            try
            {
                await Task.Factory.StartNew(() => Parse(e));
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
                {
                    Title = "DeviceFound_Strategy_3 unhandled exception",
                    Exception = ex,
                });
            }
            RestartDeviceFoundTimer();
        }

        const int _deviceTimerIntervalMs = 300000;
        Object _timerLock = new Object();
        /// <summary>
        /// 300000 ms is five minutes, and with AutoReset off the timer fires once, after five
        /// minutes without a new connection; for example, connections at 0 and 2 minutes give a
        /// single log at 7 minutes.
        /// </summary>
        private readonly Timer _deviceFoundTimer = new Timer(_deviceTimerIntervalMs){ AutoReset = false };
        private void RestartDeviceFoundTimer()
        {
            lock (_timerLock)
            {
                // Stop then Start discards the running countdown and begins a new full interval;
                // the lock keeps two connection threads from interleaving these calls.
                _deviceFoundTimer.Stop();
                _deviceFoundTimer.Start();
            }
        }

        private void OnDeviceFoundTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The count includes fallback and firmware-update devices, since they are stored in
            // _devices too.
            CountlyAnalytics.AppLogger.Log("NumberOfDevicesConnected", _devices.Count.ToString());
        }

        public void Stop()
        {
            // Does nothing before Start; devices already in _devices are kept, and no
            // TerminateDevice events are raised.
            if (_discoveryService == null)
                return;
            
            _discoveryService.DeviceConnected -= DeviceFound_Strategy_1;
            _discoveryService.Stop();
        }

        private void OnNewFallbackDeviceFound(IDevice device, int actualInterfaceNo, int requiredInterfaceNo)
        {
            NewFallbackDeviceFound?.Invoke(this, new NewFallbackDeviceFoundEventArgs
            {
                ActualInterfaceNo = actualInterfaceNo,
                RequiredInterfaceNo = requiredInterfaceNo,
                Device = device
            });
        }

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
        /// Unregister runs first and decides the outcome: if no entry exists under the device's
        /// handle, nothing is closed or released, so a repeated Terminate for the same device does
        /// nothing.
        /// </summary>
        public void Terminate(ExportLifetimeContext<PhysicalGarsanixDevice> device)
        {
            if (!Unregister(device))
            {
                return;
            }

            _discoveryService.Close(device.Value.DeviceInfo.DeviceHandle);
            Release(device);
        }

        /// <summary>
        /// Used as the pre-action of the policy checks for a known handle; it removes and disposes
        /// the old device but leaves the handle open, because the new connection on that handle is
        /// handled next under the same key.
        /// </summary>
        private void RetireReplacedDevice(ExportLifetimeContext<PhysicalGarsanixDevice> device)
        {
            if (Unregister(device))
            {
                Release(device);
            }
        }

        private bool Unregister(ExportLifetimeContext<PhysicalGarsanixDevice> device)
        {
            lock (_padLock)
            {
                return _devices.Remove(device.Value.DeviceInfo.DeviceHandle);
            }
        }

        private void Release(ExportLifetimeContext<PhysicalGarsanixDevice> device)
        {
            // TerminateDevice is raised before the lifetime context is disposed, so handlers
            // receive the device while it is still alive.
            TerminateDevice?.Invoke(this, new TerminateDeviceEventArgs(device.Value));

            device.Dispose(); 
        }

        /// <summary>
        /// Contains no await, so the whole decision runs on the calling thread before the returned
        /// task completes; the order is missing info, legality, model support, then the policy
        /// checks and the known-handle comparison.
        /// </summary>
        internal async Task Parse(DeviceConnectedEventArgs e)
        {
            var requiredDeviceInfo = e.Connection?.DeviceInfo;
            if (requiredDeviceInfo == null)
            {
                // Without device info nothing can be keyed or checked, so the connection is only
                // logged; it is not closed.
                _eventAggregator.GetEvent<InsertWarningEvent>().Publish(new LogInformation
                {
                    Title = "Parse skipped",
                    Details = "Connection or DeviceInfo is null",
                });
                return;
            }
            
            try
            {
                var name = string.IsNullOrWhiteSpace(requiredDeviceInfo.DeviceName)
                    ? Properties.Resources.String17
                    : requiredDeviceInfo.DeviceName;

                _eventAggregator.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = name + " [" + requiredDeviceInfo.OemModelName + "] device found",                    
                            Details = requiredDeviceInfo.ToString(),
                        });

                if (!_policy.IsLegal(requiredDeviceInfo))
                {
                    RejectConnection(requiredDeviceInfo, Properties.Resources.String14, "Device interface is illegal");
                    return;
                }

                bool matchingDeviceFound;
                ExportLifetimeContext<PhysicalGarsanixDevice> matchingDevice;

                // Only the lookup is locked; the result is a snapshot, and CreateDevice checks the
                // table again before storing.
                lock (_padLock)
                {
                    matchingDeviceFound = _devices.TryGetValue(requiredDeviceInfo.DeviceHandle, out matchingDevice);
                }

                // Model support is checked before the known-device branch, so an unsupported model
                // is rejected and its handle closed even when a device is already registered under
                // that handle.
                if (!_policy.IsModelSupported(requiredDeviceInfo))
                {
                    Console.WriteLine("PhysicalDeviceSupervisorProvider.Parse model not supported");
                    RejectConnection(requiredDeviceInfo, Properties.Resources.String15, "Device model is not supported");
                    return;
                }

                if (matchingDeviceFound)
                {
                    // The pre-action retires the stored device only on the paths that replace or
                    // refuse the connection; the ignored same-firmware case keeps it.
                    bool policyHandled = RunPolicyChecks(
                        e,
                        requiredDeviceInfo,
                        matchPolicyPreAction: () => RetireReplacedDevice(matchingDevice),
                        matchingDevice: matchingDevice.Value);

                    if (policyHandled)
                    {
                        return;
                    }

                    // Example: the stored device is on interface 3 with firmware 5; a reconnect
                    // reporting 3 and 5 reuses the device object with the new connection and
                    // announces it again, while 3 and 6 terminates it and closes the handle, and
                    // no new device is created in this call.
                    if (matchingDevice.Value.DeviceInfo.InterfaceNo == requiredDeviceInfo.InterfaceNo &&
                        matchingDevice.Value.DeviceInfo.FirmwareVersion == requiredDeviceInfo.FirmwareVersion)
                    {
                        IDeviceFactory factory = GetDeviceFactory();
                        ReplaceConnection(e, factory, matchingDevice);

                        NewDeviceFound?.Invoke(this, new NewDeviceFoundEventArgs(matchingDevice.Value));
                    }
                    else
                    {
                        Terminate(matchingDevice);
                    }
                }
                else
                {
                    bool policyHandled = RunPolicyChecks(e, requiredDeviceInfo);
                    if (!policyHandled)
                    {
                        Console.WriteLine("PhysicalDeviceSupervisorProvider.Parse create device");
                        CreateDevice(e, requiredDeviceInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Device identifiers are attached to Exception.Data so that the rejection event
                // carries them along with the error.
                if (requiredDeviceInfo != null)
                {
                    ex.Data["InterfaceNo"] = requiredDeviceInfo.InterfaceNo;
                    ex.Data["ModelNo"] = requiredDeviceInfo.ModelNo;
                    ex.Data["FirmwareVersion"] = requiredDeviceInfo.FirmwareVersion;
                }

                RejectConnection(requiredDeviceInfo, Properties.Resources.String12, ex);
            }
        }

        private bool RunPolicyChecks(DeviceConnectedEventArgs e, IDeviceInfo requiredDeviceInfo)
        {
            return RunPolicyChecks(e, requiredDeviceInfo, matchPolicyPreAction: () => { }, matchingDevice: null);
        }

        /// <summary>
        /// Returns true when the connection has been fully dealt with and Parse must stop. The
        /// checks run in the order obsolete, downgrade, unsupported firmware, and the first that
        /// applies wins, so an obsolete interface is never offered a downgrade.
        /// </summary>
        private bool RunPolicyChecks(DeviceConnectedEventArgs e, IDeviceInfo requiredDeviceInfo, Action matchPolicyPreAction, IDevice matchingDevice)
        {
            if (_policy.IsObsolete(requiredDeviceInfo))
            {
                matchPolicyPreAction();
                RejectConnection(requiredDeviceInfo, Properties.Resources.String13, "Device interface is obsolete");
                return true;
            }

            // Example: a device reports interface 7 and the policy answers 5; a fallback device
            // for interface 5 is stored under the handle, and the event reports actual 7 and
            // required 5.
            if (_policy.DowngradeRequired(requiredDeviceInfo, out int requiredInterfaceNo))
            {
                matchPolicyPreAction();
                Console.WriteLine($"PhysicalDeviceSupervisorProvider.Parse downgrade {requiredInterfaceNo}");
                CreateDowngradeInterface(e, requiredDeviceInfo, requiredInterfaceNo);
                return true;
            }

            if (!_modelFirmwareSupported.IsSupported(requiredDeviceInfo.ModelNo, requiredDeviceInfo.FirmwareVersion))
            {
                // If the stored device already has this firmware version, the connection counts as
                // handled with nothing done; with no stored device, the lifted comparison with
                // null is false, so a firmware-update device is created.
                if (matchingDevice?.DeviceInfo.FirmwareVersion == requiredDeviceInfo.FirmwareVersion)
                {
                    return true;
                }

                matchPolicyPreAction();
                Console.WriteLine("PhysicalDeviceSupervisorProvider.Parse firmware update required");
                CreateFirmwareUpdateRequiredInterface(e, requiredDeviceInfo);
                return true;
            }

            return false;
        }

        private void CreateDevice(DeviceConnectedEventArgs e, IDeviceInfo requiredDeviceInfo)
        {
            var handle = requiredDeviceInfo.DeviceHandle;
            Console.WriteLine($"PhysicalDeviceSupervisorProvider.CreateDevice {handle:x}  {DateTime.UtcNow}");
                        
            IDeviceFactory factory = GetDeviceFactory();

            ExportLifetimeContext<PhysicalGarsanixDevice> device;
            // _padLock is held while re-checking and creating, so two connection tasks for the
            // same handle cannot both create a device; the nested lock is re-entrant on the same
            // thread.
            lock (_padLock)
            {
                // Another task may have stored a device after Parse's lookup; if so, that device
                // only takes the new connection.
                device = GetDeviceSafe(handle);
                if (device == null)
                {
                    device = factory.Create(e.Connection, requiredDeviceInfo.InterfaceNo);
                    lock (_padLock)
                    {
                        _devices[handle] = device;
                    }
                }
                else
                {
                    ReplaceConnection(e, factory, device);
                }
            }

            // NewDeviceFound is raised after _padLock is released, so other threads waiting on the
            // table are not held while the handlers run.
            if (device != null)
            {
                NewDeviceFound?.Invoke(this, new NewDeviceFoundEventArgs(device.Value));
            }
        }

        private void CreateFirmwareUpdateRequiredInterface(DeviceConnectedEventArgs e, IDeviceInfo requiredDeviceInfo)
        {
            IDeviceFactory factory = GetDeviceFactory();
            
            // Built with CreateWithoutSync and stored under the handle, replacing any entry; this
            // stored device is what lets the firmware comparison in RunPolicyChecks recognise a
            // later connection with the same firmware.
            ExportLifetimeContext<PhysicalGarsanixDevice> device = factory.CreateWithoutSync(e.Connection, requiredDeviceInfo.InterfaceNo);
            lock (_padLock)
            {
                _devices[requiredDeviceInfo.DeviceHandle] = device;
            }

            FirmwareUpdateRequired?.Invoke(this, new FirmwareUpdateRequiredEventArgs(device.Value));
        }

        private void CreateDowngradeInterface(DeviceConnectedEventArgs e, IDeviceInfo requiredDeviceInfo, int downgradedInterfaceNo)
        {
            IDeviceFactory factory = GetDeviceFactory();
            
            // The fallback device is built for the downgraded interface number, not the one the
            // device reported.
            ExportLifetimeContext<PhysicalGarsanixDevice> device = factory.CreateFallbackDevice(e.Connection, downgradedInterfaceNo);
            lock (_padLock)
            {
                _devices[requiredDeviceInfo.DeviceHandle] = device;
            }

            OnNewFallbackDeviceFound(device.Value, requiredDeviceInfo.InterfaceNo, downgradedInterfaceNo);
        }

        private void RejectConnection(IDeviceInfo requiredDeviceInfo, string title, string exceptionMessage)
        {
            RejectConnection(requiredDeviceInfo, title, new Exception(exceptionMessage));
        }

        private void RejectConnection(IDeviceInfo requiredDeviceInfo, string title, Exception exception)
        {
            var ev = new ConnectionRejectedEventArgs
            {
                Title = title,
                DeviceInterfaceNo = requiredDeviceInfo?.InterfaceNo ?? 0,
                ModelNo = requiredDeviceInfo?.ModelNo ?? 0,
                FirmwareVersion = requiredDeviceInfo?.FirmwareVersion ?? 0,
                Exception = exception,
            };
            // A refused connection is closed, and the handle's bindings with it, so it is not
            // dialled again until the device arrives again.
            if (requiredDeviceInfo != null)
                _discoveryService.Close(requiredDeviceInfo.DeviceHandle);
            OnConnectionRejected(ev);
        }

        /// <summary>
        /// The registered device object and its lifetime context stay the same; only its connection
        /// is swapped by the factory.
        /// </summary>
        private static void ReplaceConnection(DeviceConnectedEventArgs e, IDeviceFactory factory, ExportLifetimeContext<PhysicalGarsanixDevice> newDevice)
        {
            factory.ReplaceConnection(e.Connection, newDevice);
        }

        /// <summary>
        /// Returns null for an unknown handle; locking is re-entrant, so callers already holding
        /// _padLock may use it.
        /// </summary>
        private ExportLifetimeContext<PhysicalGarsanixDevice> GetDeviceSafe(uint handle)
        {
            lock (_padLock)
            {
                if (_devices.TryGetValue(handle, out ExportLifetimeContext<PhysicalGarsanixDevice> device))
                {
                    return device;
                }
            }

            return null;
        }

        private ExportLifetimeContext<IDeviceFactory> _deviceFactory;
        /// <summary>
        /// Double-checked creation, locked on the exporter: the first caller creates one factory
        /// export, which is reused until Dispose disposes it.
        /// </summary>
        private IDeviceFactory GetDeviceFactory()
        {
            if (_deviceFactory == null)
            {
                lock (_deviceFactoryExporter)
                {
                    if (_deviceFactory == null)
                    {
                        _deviceFactory = _deviceFactoryExporter.CreateExport();
                    }
                }
            }

            return _deviceFactory.Value;
        }

        /// <summary>
        /// Detaches from and stops the discovery service and disposes the factory export;
        /// _isDisposed is set only on the disposing path, so repeated Dispose calls return early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_discoveryService != null)
                {
                    _discoveryService.DeviceConnected -= DeviceFound_Strategy_1;
                    _discoveryService.Stop();
                }

                _deviceFactory?.Dispose();

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An unknown handle does nothing; if another thread removes the device between the lookup
        /// and Unregister, Terminate also does nothing.
        /// </summary>
        public void Terminate(uint deviceHandle)
        {
            ExportLifetimeContext<PhysicalGarsanixDevice> device = GetDeviceSafe(deviceHandle);
            if (device != null)
            {
                Terminate(device);
            }
        }


    }
}
