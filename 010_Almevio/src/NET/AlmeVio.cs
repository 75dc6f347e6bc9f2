using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Almevio.NET.Logging;

namespace Almevio.NET {
    /// <summary>
    /// Keeps the list of discovered devices. Changes to _discoveredDevices are made under
    /// _discoveredDevicesLock, since native callbacks, the monitor task and epoch ends all reach
    /// it.
    /// </summary>
    public class AlmeVio
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(AlmeVio));

        private readonly IModelInterfaceLookupFactory _interfaceLookupFactory;
        private readonly int _staleDeviceIntervalSeconds;
        private DateTime _lastIahCheck;
        private DiscoveryService _discoveryService;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly ObservableCollection<IDeviceConnectionDetails> _discoveredDevices = new ObservableCollection<IDeviceConnectionDetails>();
        private Action<DeviceConnectionDetails> DiscoveredCallback { get; }
        private readonly object _discoveredDevicesLock = new object();
        /// <summary>
        /// The same delegate instance goes to every DiscoveryService built by Start, and this field
        /// keeps it referenced while this object lives.
        /// </summary>
        private AlmevioNative.IpCallbackDelegate _almevioNativeDiscoveredCallback;
        /// <summary>
        /// Each read wraps the live list rather than copying it, so changes made on callback
        /// threads show through it.
        /// </summary>
        public ReadOnlyObservableCollection<IDeviceConnectionDetails> DiscoveredDevices => new ReadOnlyObservableCollection<IDeviceConnectionDetails>(_discoveredDevices);

        /// <summary>
        /// staleDeviceIntervalSeconds is both the monitor's poll delay and the age after which an
        /// unheld device is dropped. discoveredCallback may be null, and then nothing is announced.
        /// </summary>
        public AlmeVio(Action<IDeviceConnectionDetails> discoveredCallback, IModelInterfaceLookupFactory interfaceLookupFactory, int staleDeviceIntervalSeconds = 5)
        {
            DiscoveredCallback = discoveredCallback;
            _interfaceLookupFactory = interfaceLookupFactory;
            _staleDeviceIntervalSeconds = staleDeviceIntervalSeconds;
            _almevioNativeDiscoveredCallback = AlmevioNativeDiscoveredCallback;
        }
        /// <summary>
        /// Without a callback nothing is announced, and every DeviceConnectionDetails gets a null
        /// lookup factory.
        /// </summary>
        public AlmeVio() : this(null, null)
        {
            
        }

        internal delegate void LoggingDelegate(int level, string log);

        /// <summary>
        /// Native levels 0 to 4 map to Debug through Fatal. Any other level is dropped without
        /// logging.
        /// </summary>
        [MonoPInvokeCallback(typeof(LoggingDelegate))]
        internal static void LogHandler(int level, string logStr) {
            switch (level)
            {
                case 0: log.Debug(logStr); break;
                case 1: log.Info(logStr); break;
                case 2: log.Warn(logStr); break;
                case 3: log.Error(logStr); break;
                case 4: log.Fatal(logStr); break;
            }
        }
        
        public void Start()
        {
            _discoveryService = new DiscoveryService(_almevioNativeDiscoveredCallback);
            log.Info("Starting discovery service.");
            _discoveryService.Start();
            AlmevioNative.RegisterLogLevelHandler(NativeCallbacks.LogPtr);
            // Stamped here so the first sweep, from the monitor or a callback, waits a full
            // interval before anything can be dropped.
            _lastIahCheck = DateTime.UtcNow;
            // The token only keeps the task from starting if it is already cancelled. After that
            // MonitorDevicesAsync watches it itself.
            if (_cancellationTokenSource == null)
                _cancellationTokenSource = new CancellationTokenSource();
            Task.Run(MonitorDevicesAsync, _cancellationTokenSource.Token);
        }
        
        /// <summary>
        /// Runs on the native callback thread for each announce. If a live holder exists for the
        /// handle, only last-seen times move. Otherwise released holders on the same addresses are
        /// forgotten and entries with this handle on another device address are discarded. The new
        /// entry is added and announced only when nothing remains on this address pair.
        /// </summary>
        internal void AlmevioNativeDiscoveredCallback(ref AlmevioNative.DeviceConnectionDetails nativeDeviceConnectionDetails)
        {
            int garsanixHandle = nativeDeviceConnectionDetails.GarsanixHandle;
            DeviceConnectionDetails converted = Convert(ref nativeDeviceConnectionDetails);
            bool announce = false;
            lock (_discoveredDevicesLock)
            {
                // Copied to lists so the removals below don't change the collection while it is
                // being enumerated.
                List<IDeviceConnectionDetails> sameHandle = _discoveredDevices.Where(a => a.GarsanixHandle == garsanixHandle).ToList();
                // A live holder wins wherever it is. Even an announce from a new address is then
                // not added.
                List<IDeviceConnectionDetails> live = sameHandle.Where(a => a is DeviceConnectionDetails x && x.HoldsLiveConnection).ToList();

                if (live.Any())
                {
                    // The device is still held by a live connection, so only
                    // its last-seen time is refreshed.
                    live.ForEach(a => ((DeviceConnectionDetails)a)._lastIah = DateTime.UtcNow);
                }
                else
                {
                    // Only the device address is compared here, while onAddress also compares the
                    // destination. An entry with the same device address but another destination
                    // falls in neither list. It stays, and the new entry is added beside it.
                    List<IDeviceConnectionDetails> others = sameHandle.Where(a => !SameAddress(a.DeviceIpAddressBytes, converted.DeviceIpAddressBytes)).ToList();

                    // Every device we already know about with this handle on
                    // the address this announce came from.
                    List<IDeviceConnectionDetails> onAddress = sameHandle.Where(a => SameAddress(a.DeviceIpAddressBytes, converted.DeviceIpAddressBytes) && SameAddress(a.DestinationDeviceIpAddressBytes, converted.DestinationDeviceIpAddressBytes)).ToList();

                    // A released holder is gone already: its Released has
                    // arrived, so forget it without disconnecting a second
                    // time.
                    List<IDeviceConnectionDetails> releasedByHost = onAddress.Where(a => a is DeviceConnectionDetails y && y.ReleasedByHost).ToList();
                    if (releasedByHost.Any())
                    {
                        ForgetReleased(releasedByHost);
                        // Filtered by reference, since entries may compare equal while being
                        // different objects.
                        onAddress = onAddress.Where(_ => !releasedByHost.Any(released => ReferenceEquals(released, _))).ToList();
                    }

                    if (others.Any())
                    {
                        // This handle is now reachable at a different
                        // address, so whatever we had was stale.
                        DiscardDiscovered(others);
                    }

                    // announce is set only here, so refreshes and live-holder hits never reach
                    // DiscoveredCallback.
                    if (onAddress.Any() == false)
                    {
                        _discoveredDevices.Add(converted);
                        announce = true;
                    }
                    else
                    {
                        // announce re-sent by a device which is already in
                        // the list. Only its last-seen time is refreshed.
                        onAddress.ForEach(a => ((DeviceConnectionDetails)a)._lastIah = DateTime.UtcNow);
                    }
                }
                // Called on every announce, but the _lastIahCheck gate lets it act at most once
                // per interval.
                RemoveStaleDiscoveries();
            }

            // DiscoveredCallback can take time to handle, so we don't want to
            // lock on it. And only a newly added device is announced.
            if (DiscoveredCallback != null && announce)
                DiscoveredCallback(converted);
        }

        /// <summary>
        /// Both null counts as the same address. Exactly one null never does.
        /// </summary>
        private static bool SameAddress(byte[] a, byte[] b) {
            return ReferenceEquals(a, b) || (a != null && b != null && a.SequenceEqual(b));
        }

        /// <summary>
        /// Removes exactly this entry and nothing else. Two entries can
        /// compare equal while being entirely different devices, since the
        /// newly built one of a later discovery and a held connection of an
        /// earlier one share handle and addresses too often.
        /// </summary>
        private void RemoveByReference(IDeviceConnectionDetails entry)
        {
            // Stops at the first match from the end, so only one occurrence of the entry is
            // removed.
            for (int i = _discoveredDevices.Count - 1; i >= 0; i--)
                if (ReferenceEquals(_discoveredDevices[i], entry))
                {
                    _discoveredDevices.RemoveAt(i);
                    return;
                }
        }

        /// <summary>
        /// Removes every discovered device which wasn't seen again within a
        /// configurable interval and isn't held
        /// </summary>
        private void RemoveStaleDiscoveries()
        {
            // Callers must hold _discoveredDevicesLock. For example, with a 5-second interval at
            // time t the expiry is t-5s. The sweep runs only if the last one was before t-5s, and
            // then drops unheld devices last seen before t-5s.
            DateTime now = DateTime.UtcNow;
            DateTime iahExpiry = now.AddSeconds(-_staleDeviceIntervalSeconds);

            // We only need to poll on the interval
            if (_lastIahCheck < iahExpiry)
            {
                List<IDeviceConnectionDetails> staleDevices =
                    _discoveredDevices.Where(a => a is DeviceConnectionDetails x && x._lastIah < iahExpiry && !x.HoldsLiveConnection).ToList();
                DiscardDiscovered(staleDevices);
                _lastIahCheck = now;
            }
        }

        /// <summary>
        /// Stops tracking the given discovered devices and tears down any
        /// connection they still hold on a background thread, because this
        /// class is called from inside native callbacks where blocking stalls
        /// discovery.
        /// </summary>
        private void DiscardDiscovered(List<IDeviceConnectionDetails> details)
        {
            // An empty list schedules no background task.
            if (details.Count == 0)
                return;
            // Entries leave the list at once, under the caller's lock. Disconnect runs later on
            // the thread pool, after the entry is already gone. A failed Disconnect is logged and
            // the remaining ones still run.
            details.ForEach(RemoveByReference);
            Task.Run(() =>
            {
                foreach (IDeviceConnectionDetails staleDevice in details)
                {
                    try
                    {
                        staleDevice.Disconnect();
                    }
                    catch (Exception e)
                    {
                        log.Warn($"Disconnect of discarded device {staleDevice.GarsanixHandle} failed", e);
                    }
                }
            });
        }

        /// <summary>
        /// The host has already released these obcoms, so there is nothing to
        /// disconnect with. Only the entries are forgotten.
        /// </summary>
        private void ForgetReleased(List<IDeviceConnectionDetails> details)
        {
            details.ForEach(RemoveByReference);
        }

        /// <summary>
        /// A connection came to an end. The entry is forgotten only while it
        /// still describes the epoch which is ending, so that a late end of a
        /// previous epoch does not remove a device which has just been
        /// announced again.
        /// </summary>
        internal void NotifyEpochEnded(DeviceConnectionDetails entry, DeviceListener epoch)
        {
            // The entry is locked first, then the list. Code taking both locks must use the same
            // order.
            lock (entry)
            lock (_discoveredDevicesLock)
            {
                DeviceListener current = entry.CurrentEpoch;
                // An entry with no current epoch is treated as ending with any epoch.
                if (current != null && !ReferenceEquals(current, epoch))
                    return;
                // Only an entry still in the list is discarded, so a second end for it disconnects
                // nothing.
                if (_discoveredDevices.Any(a => ReferenceEquals(a, entry)))
                    DiscardDiscovered(new List<IDeviceConnectionDetails> { entry });
            }
        }
        
        /// <summary>
        /// The connection under this handle is gone (DisconnectCallback), so its entries are
        /// forgotten until the device announces itself again.
        /// </summary>
        internal void NotifyDeviceConnectionLost(int garsanixHandle)
        {
            lock (_discoveredDevicesLock)
            {
                ForgetReleased(_discoveredDevices.Where(a => a.GarsanixHandle == garsanixHandle).ToList());
            }
        }

        /// <summary>
        /// Converts the DeviceConnectionDetails from the native format to C#
        /// format. It should not modify the DeviceConnectionDetails in any way
        /// as it is executed in the callback thread.
        /// </summary>
        private DeviceConnectionDetails Convert(ref AlmevioNative.DeviceConnectionDetails deviceConnectionDetails)
        {
            return new DeviceConnectionDetails(this, _interfaceLookupFactory, ref deviceConnectionDetails);
        }

        private async Task MonitorDevicesAsync()
        {
            // If Stop has already cleared the source, the loop never starts.
            var token = _cancellationTokenSource?.Token;
            if (token is null) return;
            while (!token.Value.IsCancellationRequested)
            {
                try
                {
                    lock (_discoveredDevicesLock)
                    {
                        // The lock is taken because native callbacks change the list on other
                        // threads.
                        RemoveStaleDiscoveries();
                    }
                    // Cancellation during the delay throws an OperationCanceledException, which
                    // ends the loop below.
                    await Task.Delay(TimeSpan.FromSeconds(_staleDeviceIntervalSeconds), token.Value);
                }
                catch (OperationCanceledException)
                {
                    log.Debug("MonitorDevicesAsync cancelled");
                    break;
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
        /// Discovery is disposed before the monitor is cancelled. Both fields are cleared, so a
        /// second Stop only logs.
        /// </summary>
        public void Stop()
        {
            log.Info("Stopping Almevio...");
            if (_discoveryService != null)
            {
                _discoveryService.Dispose();
                _discoveryService = null;
            }
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }
    }

    /// <summary>
    /// Routes a native event to the object which asked for it.
    ///
    /// Each target is registered under a context value of its own, which
    /// native code passes back with every callback.
    /// </summary>
    internal static class NativeCallbacks
    {
        /// <summary>
        /// A value is a target itself, a WeakReference to one, or a ReleaseAck. Resolve unwraps the
        /// first two.
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, object> Targets =
            new ConcurrentDictionary<IntPtr, object>();

        private static long _lastContext;

        internal static IntPtr Register(object target)
        {
            // Contexts start at 1 and are never reused, so zero never names a target. In a 32-bit
            // process new IntPtr throws OverflowException once the counter passes int.MaxValue.
            IntPtr context = new IntPtr(Interlocked.Increment(ref _lastContext));
            Targets[context] = target;
            return context;
        }

        internal static void Unregister(IntPtr context)
        {
            Targets.TryRemove(context, out _);
        }

        /// <summary>
        /// Re-points an existing context at another target. The context value
        /// is unchanged, so any native callback which is already in flight
        /// for it finds what it was waiting for.
        /// </summary>
        internal static void Replace(IntPtr context, object target)
        {
            Targets[context] = target;
        }

        /// <summary>
        /// Returns a new context for the ack. The context in covers stays registered until Released
        /// arrives on the returned one.
        /// </summary>
        internal static IntPtr RegisterReleaseAck(IntPtr covers, object rooted = null)
        {
            return Register(new ReleaseAck(covers, rooted));
        }

        /// <summary>
        /// Stays registered until the host's Released arrives, at which point
        /// the context it covers is unregistered as well. Rooted is kept alive
        /// until then.
        /// </summary>
        private sealed class ReleaseAck
        {
            internal readonly IntPtr Covers;
            internal readonly object Rooted;

            internal ReleaseAck(IntPtr covers, object rooted)
            {
                Covers = covers;
                Rooted = rooted;
            }
        }

        // Held in static fields so the delegates handed to native code are
        // never collected.
        private static readonly AlmevioNative.IpWithContextDelegate DiscoveredDelegate = OnDiscovered;
        private static readonly AlmevioNative.OnParamWithContextDelegate ParamDelegate = OnParam;
        private static readonly AlmevioNative.OnHeartbeatWithContextDelegate HeartbeatDelegate = OnHeartbeat;
        private static readonly AlmevioNative.IpWithContextDelegate DisconnectedDelegate = OnDisconnected;
        private static readonly AlmevioNative.CompletionWithContextDelegate CompletionDelegate = OnCompletion;
        private static readonly AlmevioNative.ReleasedWithContextDelegate ReleasedDelegate = OnReleased;
        private static readonly AlmeVio.LoggingDelegate LogDelegate = AlmeVio.LogHandler;

        /// <summary>
        /// The pointers are taken once. They stay callable because the delegates above sit in
        /// static fields.
        /// </summary>
        internal static readonly IntPtr DiscoveredPtr = Marshal.GetFunctionPointerForDelegate(DiscoveredDelegate);
        internal static readonly IntPtr ParamPtr = Marshal.GetFunctionPointerForDelegate(ParamDelegate);
        internal static readonly IntPtr HeartbeatPtr = Marshal.GetFunctionPointerForDelegate(HeartbeatDelegate);
        internal static readonly IntPtr DisconnectedPtr = Marshal.GetFunctionPointerForDelegate(DisconnectedDelegate);
        internal static readonly IntPtr CompletionPtr = Marshal.GetFunctionPointerForDelegate(CompletionDelegate);
        internal static readonly IntPtr ReleasedPtr = Marshal.GetFunctionPointerForDelegate(ReleasedDelegate);
        internal static readonly IntPtr LogPtr = Marshal.GetFunctionPointerForDelegate(LogDelegate);

        /// <summary>
        /// The host's release acknowledgements still waiting for Released.
        /// Test seam only.
        /// </summary>
        internal static int PendingReleaseAcksForTests => Targets.Values.Count(a => a is ReleaseAck);

        /// <summary>
        /// How many live targets are an instance of T, whatever their
        /// address. Test seam only.
        /// </summary>
        internal static int RegisteredForTests<T>()
        {
            return Targets.Values.Count(a => a is T);
        }

        /// <summary>
        /// Tells whether a context is still registered. Test seam only, so
        /// that the holding table can be checked for a leak.
        /// </summary>
        internal static bool IsRegisteredForTests(IntPtr context)
        {
            return Targets.ContainsKey(context);
        }

        /// <summary>
        /// Lets tests drive the routing and teardown without a native library.
        /// </summary>
        internal static void DeliverReleasedForTests(IntPtr context, int garsanixHandle)
        {
            OnReleased(context, garsanixHandle);
        }

        internal static void DeliverHeartbeatForTests(IntPtr context)
        {
            OnHeartbeat(context);
        }

        /// <summary>
        /// Returns null for an unknown context, a collected weak target or a target of another
        /// type, so the callbacks below then do nothing.
        /// </summary>
        private static T Resolve<T>(IntPtr context) where T : class
        {
            if (!Targets.TryGetValue(context, out object target))
                return null;

            if (target is WeakReference<T> weakReference)
                return weakReference.TryGetTarget(out T live) ? live : null;

            return target as T;
        }

        [MonoPInvokeCallback(typeof(AlmevioNative.IpWithContextDelegate))]
        private static void OnDiscovered(IntPtr context, ref AlmevioNative.DeviceConnectionDetails deviceConnectionDetails)
        {
            Resolve<AlmevioNative.IpCallbackDelegate>(context)?.Invoke(ref deviceConnectionDetails);
        }

        [MonoPInvokeCallback(typeof(AlmevioNative.OnParamWithContextDelegate))]
        private static void OnParam(IntPtr context, ref AlmevioNative.DataResults dataResults)
        {
            Resolve<DeviceListener>(context)?.DeliverParam(ref dataResults);
        }

        [MonoPInvokeCallback(typeof(AlmevioNative.OnHeartbeatWithContextDelegate))]
        private static void OnHeartbeat(IntPtr context)
        {
            Resolve<DeviceListener>(context)?.DeliverHeartbeat();
        }

        [MonoPInvokeCallback(typeof(AlmevioNative.IpWithContextDelegate))]
        private static void OnDisconnected(IntPtr context, ref AlmevioNative.DeviceConnectionDetails deviceConnectionDetails)
        {
            // The connection details passed by native code are not used.
            Resolve<DeviceListener>(context)?.DeliverDisconnect();
        }

        [MonoPInvokeCallback(typeof(AlmevioNative.CompletionWithContextDelegate))]
        private static void OnCompletion(IntPtr context, bool success)
        {
            Resolve<DeviceListener>(context)?.DeliverCompletion(success);
        }

        /// <summary>
        /// Released removes whatever the context holds, and only a ReleaseAck also unregisters the
        /// context it covers. A repeated Released finds nothing and does nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(AlmevioNative.ReleasedWithContextDelegate))]
        private static void OnReleased(IntPtr context, int garsanixHandle)
        {
            // Dropping the ack lets what it rooted go with it.
            if (Targets.TryRemove(context, out object released) &&
                released is ReleaseAck ack)
                Unregister(ack.Covers);
        }
    }
}
