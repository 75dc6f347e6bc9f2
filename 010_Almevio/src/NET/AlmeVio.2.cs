/*
 * Keeps a live list of devices found by native discovery and removes entries that stop announcing.
 * Start creates the native discovery service with AlmevioNativeDiscoveredCallback, sends native
 * log output to log4net and launches MonitorDevicesAsync. Each announcement then adds, refreshes
 * or replaces the entry for its GarsanixHandle, and both announcements and the monitor task run
 * the stale sweep. Every change to _discoveredDevices happens under _discoveredDevicesLock,
 * including removals that DisconnectCallback and failed connects request through
 * NotifyDeviceConnectionLost. Stop disposes the discovery service and cancels the monitor loop.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Almevio.NET
{
    public class AlmeVio
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AlmeVio));
        /// <summary>
        /// May be null, as the parameterless constructor passes null; each DeviceConnectionDetails
        /// receives it and calls it with ?.
        /// </summary>
        private readonly IModelInterfaceLookupFactory _interfaceLookupFactory;
        private DiscoveryService _discoveryService;
        /// <summary>
        /// Start passes a function pointer for this delegate to native code, and the field ties the
        /// delegate's lifetime to this instance rather than to Start.
        /// </summary>
        private AlmevioNative.IpCallbackDelegate _almevioNativeDiscoveredCallback;
        /// <summary>
        /// Serves as both the monitor task's delay and the age after which an entry counts as
        /// stale.
        /// </summary>
        private readonly int _staleDeviceIntervalSeconds;
        /// <summary>
        /// Stop disposes this source and sets it to null; Start creates a new one when it finds
        /// null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Start hands native code a pointer to this delegate, so it is held for the life of the
        /// instance; LogHandler is static and touches no instance state.
        /// </summary>
        private LoggingDelegate _loggingDelegate = LogHandler;
        private readonly object _discoveredDevicesLock = new object();
        private readonly ObservableCollection<IDeviceConnectionDetails> _discoveredDevices =
            new ObservableCollection<IDeviceConnectionDetails>();

        /// <summary>
        /// Time of the last stale sweep; RemoveStaleDiscoveries doesn't sweep again until this is
        /// more than one interval old.
        /// </summary>
        private DateTime _lastIahCheck;

        public AlmeVio(Action<IDeviceConnectionDetails> discoveredCallback, IModelInterfaceLookupFactory interfaceLookupFactory, int staleDeviceIntervalSeconds = 5)
        {
            // A null discoveredCallback is allowed: announcements still update the list, but no
            // caller is told about new devices.
            DiscoveredCallback = discoveredCallback;
            _interfaceLookupFactory = interfaceLookupFactory;
            _staleDeviceIntervalSeconds = staleDeviceIntervalSeconds;
            _almevioNativeDiscoveredCallback = AlmevioNativeDiscoveredCallback;
        }

        public AlmeVio() : this(null, null)
        {
        }

        /// <summary>
        /// Declared over the concrete type; the Action&lt;IDeviceConnectionDetails&gt; from the
        /// constructor fits it through delegate contravariance.
        /// </summary>
        private Action<DeviceConnectionDetails> DiscoveredCallback { get; }

        /// <summary>
        /// Each read wraps the live collection without copying it, so later additions and removals
        /// show through the returned view.
        /// </summary>
        public ReadOnlyObservableCollection<IDeviceConnectionDetails> DiscoveredDevices => new ReadOnlyObservableCollection<IDeviceConnectionDetails>(_discoveredDevices);
    
        private static void LogHandler(int level, string logStr)
        {
            // Any level other than the five listed is dropped without logging.
            switch (level)
            {
                case (int)AlmevioNative.LogLevel.ALMEVIO_LOG_DEBUG:
                    log.Debug(logStr);
                    break;
                case (int)AlmevioNative.LogLevel.ALMEVIO_LOG_INFO:
                    log.Info(logStr);
                    break;
                case (int)AlmevioNative.LogLevel.ALMEVIO_LOG_WARN:
                    log.Warn(logStr);
                    break;
                case (int)AlmevioNative.LogLevel.ALMEVIO_LOG_ERROR:
                    log.Error(logStr);
                    break;
                case (int)AlmevioNative.LogLevel.ALMEVIO_LOG_FATAL:
                    log.Fatal(logStr);
                    break;
            }
        }

        public void Start()
        {
            _discoveryService = new DiscoveryService(_almevioNativeDiscoveredCallback);
            log.Info("Starting discovery service.");
            _discoveryService.Start();

            AlmevioNative.RegisterLogLevelHandler(Marshal.GetFunctionPointerForDelegate(_loggingDelegate));
 
            // Starting the sweep clock here means the first sweep happens no sooner than one
            // interval after Start.
            _lastIahCheck = DateTime.UtcNow;
            // After Stop the source is null; a fresh one lets the monitor loop run again.
            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }
            // Not awaited; the loop ends when Stop cancels this token.
            Task.Run(() => MonitorDevicesAsync(), _cancellationTokenSource.Token);
        }

        internal void AlmevioNativeDiscoveredCallback(ref AlmevioNative.DeviceConnectionDetails nativeDeviceConnectionDetails)
        {
            var garsanixHandle = nativeDeviceConnectionDetails.GarsanixHandle;
            var convertedDeviceConnectionDetails = Convert(ref nativeDeviceConnectionDetails);
            bool newDevice = false;
            lock (_discoveredDevicesLock)
            {
                var existingDevicesCopy = _discoveredDevices.Where(x => x.GarsanixHandle == garsanixHandle).ToList();
                var lookup =
                    existingDevicesCopy.ToLookup(x => x.DeviceIpAddressBytes.SequenceEqual(convertedDeviceConnectionDetails.DeviceIpAddressBytes));
                var devicesWithSameIp = lookup[true].ToList();
                var staleDevices = lookup[false].ToList();
                if (staleDevices.Any())
                {
                    staleDevices.ForEach(x => _discoveredDevices.Remove(x));
                }
                if (!devicesWithSameIp.Any())
                {
                    _discoveredDevices.Add(convertedDeviceConnectionDetails);
                    newDevice = true;
                }
                else
                {
                    // Only the existing entry's timestamp changes; the freshly converted object is
                    // dropped, so callers keep the instance they already hold.
                    devicesWithSameIp.ForEach(x => ((DeviceConnectionDetails)x)._lastIah = DateTime.UtcNow);
                }
                // Sweeping here as well removes stale entries even while the monitor task is
                // waiting.
                RemoveStaleDiscoveries();
            }
            // Runs after the lock is released, so a slow callback doesn't hold up the monitor task
            // or other announcements.
            if (DiscoveredCallback != null && newDevice)
            {
                DiscoveredCallback(convertedDeviceConnectionDetails);
            }
        }

        /// <summary>
        /// Callers must hold _discoveredDevicesLock. With a 5-second interval and the last check at
        /// t=0, a call at t=3 gives an expiry of t=-2, so nothing happens. A call at t=6 gives an
        /// expiry of t=1, so every entry last announced before t=1 is removed and the check time
        /// becomes 6.
        /// </summary>
        private void RemoveStaleDiscoveries()
        {
            var now = DateTime.UtcNow;
            var iahExpiry = now.AddSeconds(-_staleDeviceIntervalSeconds);
            if (_lastIahCheck < iahExpiry)
            {
                // Loops over a copy because entries are removed from the collection during the
                // loop.
                var deviceCopy = _discoveredDevices.ToList();
                deviceCopy.ForEach(x =>
                {
                    // The cast holds because every entry is created by Convert.
                    if (((DeviceConnectionDetails)x)._lastIah < iahExpiry)
                    {
                        _discoveredDevices.Remove(x);
                    }
                });

                _lastIahCheck = now;
            }
        }

        /// <summary>
        /// Removes every entry with this handle and does nothing when none match; called by
        /// DisconnectCallback and by a failed Connect.
        /// </summary>
        internal void NotifyDeviceConnectionLost(int garsanixHandle)
        {
            lock (_discoveredDevicesLock)
            {
                var devicesToBeRemoved = _discoveredDevices.Where(x => x.GarsanixHandle == garsanixHandle).ToList();
                devicesToBeRemoved.ForEach(x => _discoveredDevices.Remove(x));
            }
        }

        private DeviceConnectionDetails Convert(ref AlmevioNative.DeviceConnectionDetails deviceConnectionDetails)
        {
            return new DeviceConnectionDetails(this, _interfaceLookupFactory, ref deviceConnectionDetails);
        }

        private async Task MonitorDevicesAsync()
        {
            // The OperationCanceledException that Task.Delay throws on Stop is caught inside the
            // loop, and this condition then ends the loop.
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    lock (_discoveredDevicesLock)
                    {
                        RemoveStaleDiscoveries();
                    }
                    await Task.Delay(TimeSpan.FromSeconds(_staleDeviceIntervalSeconds), _cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    log.Debug("MonitorDevicesAsync cancelled");
                }
            }
        }

        public static void DisableGarsanixLog()
        {
            AlmevioNative.DisableGarsanixLog();
        }

        public static void EnableGarsanixLog()
        {
            AlmevioNative.EnableGarsanixLog();
        }

        /// <summary>
        /// Disposing releases the native discovery service; Cancel wakes the monitor task out of
        /// Task.Delay.
        /// </summary>
        public void Stop()
        {
            log.Info("Stopping Almevio...");
            _discoveryService?.Dispose();
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }

        delegate void LoggingDelegate(int level, string log);
    }
}
