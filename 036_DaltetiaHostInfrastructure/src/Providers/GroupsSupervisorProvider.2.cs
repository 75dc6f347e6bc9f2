/*
 * Tracks numbered groups and keeps their channel membership in step with devices as they appear on
 * and disappear from the virtual and physical supervisors. Start builds the group table, attaches
 * a membership observer to every known device and subscribes to device events. Each observer
 * raises Amended, and Group_Amended applies that change to the matching group under a per-device
 * semaphore. TerminateDevice takes the same semaphore, removes the device's observer and channels,
 * and retires the lock. Session notifications refresh the groups and switch off activated groups
 * that have no members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupsSupervisorProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GroupsSupervisorProvider : IDisposable
    {
        #region Fields

        /// <summary>
        /// Separate dictionary filled from Groups in Start, so adding or removing keys through the
        /// public Groups property does not change the set that amendments and removals look up or
        /// iterate. Until Start it is empty, so session callbacks that arrive earlier find no
        /// groups.
        /// </summary>
        private Dictionary<int, GroupModel> _safeGroups = new Dictionary<int, GroupModel>();

        /// <summary>
        /// One single-slot semaphore per device, which serializes amendments and termination for
        /// that device. The instance stored here is also the identity that Group_Amended compares
        /// against.
        /// </summary>
        private ConcurrentDictionary<IDevice, SemaphoreSlim> _deviceLocks;
        /// <summary>
        /// The live observer lifetime for each device; removing an entry is how Add and Remove
        /// decide whether a device was already being watched.
        /// </summary>
        private ConcurrentDictionary<IDevice, ExportLifetimeContext<DeviceGroupMembershipObserver>> _observers;
        private bool _isDisposed;

        private readonly AttachedDeviceSupervisors _supervisors;
        private readonly ExportFactory<DeviceGroupMembershipObserver> _factory;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILayerModelFactory _layerModelFactory;
        private readonly IGroupSessionInfoProvider _groupSessionInfoProvider;

        #endregion Fields

        #region Constructors

        [ImportingConstructor]
        internal GroupsSupervisorProvider(AttachedDeviceSupervisors supervisors,
                                          ExportFactory<DeviceGroupMembershipObserver> factory,
                                          IEventAggregator eventAggregator,
                                          ILayerModelFactory layerModelFactory,
                                          IGroupSessionInfoProvider groupSessionInfoProvider)
        {
            _supervisors = supervisors;
            _factory = factory;
            _eventAggregator = eventAggregator;
            _layerModelFactory = layerModelFactory;
            _groupSessionInfoProvider = groupSessionInfoProvider;

            // Both session subscriptions are made here rather than in Start, so Dispose can always
            // remove them whether or not Start ran.
            _groupSessionInfoProvider.SessionDataApplied += OnSessionDataApplied;
            _eventAggregator.GetEvent<SessionDeviceClonesAppliedEvent>().Subscribe(OnSessionDeviceClonesApplied);
        }

        #endregion Constructors

        #region Properties

        public IDictionary<int, GroupModel> Groups { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Both device dictionaries are replaced here and are null before the first call.
        /// ToDictionary throws if two groups share a GroupNumber, for example two models both
        /// numbered 3.
        /// </summary>
        public void Start(List<GroupModel> groups)
        {
            _observers = new ConcurrentDictionary<IDevice, ExportLifetimeContext<DeviceGroupMembershipObserver>>();
            _deviceLocks = new ConcurrentDictionary<IDevice, SemaphoreSlim>();

            Groups = groups.ToDictionary(k => k.GroupNumber);
            _safeGroups = new Dictionary<int, GroupModel>(Groups);

            // Devices already present are attached from copies of the supervisor lists before the
            // device events are hooked up below.
            _supervisors.Virtual.DevicesCopy.ForEach(Add);
            _supervisors.Physical.DevicesCopy.ForEach(Add);

            _supervisors.Virtual.NewDeviceFound += Virtual_NewDeviceFound;
            _supervisors.Virtual.NewFallbackDeviceFound += Virtual_NewFallbackDeviceFound;
            _supervisors.Virtual.TerminateDevice += Virtual_TerminateDevice;

            _supervisors.Physical.NewDeviceFound += Physical_NewDeviceFound;
            _supervisors.Physical.NewFallbackDeviceFound += Physical_NewFallbackDeviceFound;
            _supervisors.Physical.TerminateDevice += Physical_TerminateDevice;

            _factory.CreateExport();
        }

        /// <summary>
        /// Handles both first discovery and rediscovery of a device. If an observer already exists,
        /// it is stopped, unhooked and disposed. The device's lock entry is dropped, and the
        /// device's channels are stripped from every group, so the new observer starts from an
        /// empty membership.
        /// </summary>
        private void Add(IDevice device)
        {
            System.Console.WriteLine("GroupSupervisorProvider.Add " + device.Layout.DeviceName.Value);

            ExportLifetimeContext<DeviceGroupMembershipObserver> observerLifetime;
            if (_observers.TryRemove(device, out observerLifetime))
            {
                System.Console.WriteLine("GroupSupervisorProvider.Add replacing existing observer");

                observerLifetime.Value.Stop();
                observerLifetime.Value.Amended -= Group_Amended;
                observerLifetime.Dispose();

                SemaphoreSlim removedLock;
                _deviceLocks.TryRemove(device, out removedLock);

                foreach (KeyValuePair<int, GroupModel> kvp in _safeGroups)
                {
                    kvp.Value.RemoveDeviceChannels(device);
                }
            }

            // The handler is attached before Start so that no amendment raised while the observer
            // starts is missed.
            ExportLifetimeContext<DeviceGroupMembershipObserver> device_observer = _factory.CreateExport();
            device_observer.Value.Amended += Group_Amended;
            device_observer.Value.Start(device);
            _observers.TryAdd(device, device_observer);
        }

        /// <summary>
        /// Applies one amendment to the group named by item.Group; amendments for group numbers not
        /// loaded by Start are ignored.
        /// </summary>
        private async Task ApplyAmendment(GroupAmendmentEventArgs item)
        {
            GroupModel group;
            if (!_safeGroups.TryGetValue(item.Group, out group))
            {
                return;
            }

            IDeviceInfo devInfo = item.Device.DeviceInfo;

            try
            {
                switch (item.Revison)
                {
                    case GroupRevision.Add:
                    // Add and Restore take the same path: the layer layout is fetched by model
                    // number, interface number, channel number and group, then the channel joins
                    // the group with it.
                    case GroupRevision.Restore:
                        {
                            ILayerModelLayout layerModel = _layerModelFactory.Fetch(devInfo.ModelNo, devInfo.InterfaceNo, item.Channel.DeviceChannelNo, item.Group);
                            await group.Add(item.Channel, layerModel).ConfigureAwait(false);
                        }
                        break;

                    case GroupRevision.Remove:
                        await group.Remove(item.Channel, false).ConfigureAwait(false);
                        break;

                    case GroupRevision.Imobolize:
                        await group.Imobilize(item.Channel).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception exe)
            {
                string deviceInfo = devInfo == null ? string.Empty : devInfo.ToString();

                _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo
                                {
                                    Exception = exe,
                                    Title = string.Format("Failed to retrieve channel #{0} layer{1}", item.Channel.DeviceChannelNo, deviceInfo)
                                });
            }
        }

        private SemaphoreSlim GetDeviceLock(IDevice device)
        {
            // GetOrAdd creates the semaphore on first use. After TerminateDevice drops the entry,
            // the next caller gets a new instance.
            return _deviceLocks.GetOrAdd(device, _ => new SemaphoreSlim(1, 1));
        }

        /// <summary>
        /// Does nothing for a device with no registered observer. Otherwise it unhooks the observer
        /// first, so no further amendments arrive, then removes each of the device's input channels
        /// from each group.
        /// </summary>
        private async Task Remove(IDevice device)
        {
            System.Console.WriteLine("GroupSupervisorProvider.Remove");

            ExportLifetimeContext<DeviceGroupMembershipObserver> observer;
            if (_observers.TryRemove(device, out observer))
            {
                observer.Value.Stop();
                observer.Value.Amended -= Group_Amended;
                observer.Dispose();

                try
                {
                    List<IInputChannel> channels = device.Layout.InputChannels.ToList();
                    // The group table is snapshotted with ToList before the awaited removals, so
                    // the loop enumerates a fixed list.
                    foreach (KeyValuePair<int, GroupModel> kvp in _safeGroups.ToList())
                    {
                        GroupModel group = kvp.Value;
                        foreach (IInputChannel channel in channels)
                        {
                            await group.Remove(channel, true).ConfigureAwait(false);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// An event handler, hence async void; the outer catch keeps any exception from escaping to
        /// the raising thread by publishing it instead.
        /// </summary>
        private async void Group_Amended(object sender, GroupAmendmentEventArgs e)
        {
            try
            {
                SemaphoreSlim deviceLock = GetDeviceLock(e.Device);
                // Waits at most 30 seconds for the device's lock. On timeout the amendment is
                // logged as an error and dropped, not retried.
                if (!await deviceLock.WaitAsync(TimeSpan.FromSeconds(30)).ConfigureAwait(false))
                {
                    _eventAggregator.GetEvent<InsertErrorEvent>()
                                    .Publish(new LogInformation() { Title = "GroupsSupervisorProvider: Timeout acquiring device lock for Group_Amended" });
                    return;
                }

                try
                {
                    // An amendment is applied only while its lock is still the device's current one.
                    SemaphoreSlim current;
                    if (_deviceLocks.TryGetValue(e.Device, out current) && current == deviceLock)
                    {
                        await ApplyAmendment(e).ConfigureAwait(false);
                    }
                }
                finally
                {
                    deviceLock.Release();
                }
            }
            catch (Exception exe)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo { Exception = exe, Title = "GroupsSupervisorProvider: Unhandled exception in Group_Amended" });
            }
        }

        /// <summary>
        /// Runs removal under the device's lock, so it cannot interleave with an amendment being
        /// applied to the same device. On a 30-second timeout it logs and returns without removing
        /// anything.
        /// </summary>
        private async Task TerminateDevice(IDevice device)
        {
            SemaphoreSlim deviceLock = GetDeviceLock(device);
            if (!await deviceLock.WaitAsync(TimeSpan.FromSeconds(30)).ConfigureAwait(false))
            {
                _eventAggregator.GetEvent<InsertErrorEvent>()
                                .Publish(new LogInformation() { Title = "GroupsSupervisorProvider: Timeout acquiring device lock for TerminateDevice" });
                return;
            }

            try
            {
                await Remove(device).ConfigureAwait(false);
            }
            finally
            {
                // The lock is removed while still held, then released. A waiter that acquires it
                // afterwards finds it is no longer current and skips its amendment. A device later
                // added under the same key therefore gets a fresh semaphore from GetDeviceLock.
                SemaphoreSlim removed;
                _deviceLocks.TryRemove(device, out removed);
                deviceLock.Release();
            }
        }

        /// <summary>
        /// Async void event handler; exceptions from termination are published rather than thrown.
        /// </summary>
        private async void Physical_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            try
            {
                await TerminateDevice(e.Device).ConfigureAwait(false);
            }
            catch (Exception exe)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo { Exception = exe, Title = "GroupsSupervisorProvider: Unhandled exception in Physical_TerminateDevice" });
            }
        }

        private void Physical_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            // Physical discoveries run Add on the thread pool, so the supervisor's raising thread
            // is not held while the observer starts.
            Task.Run(() => Add(e.Device));
        }

        private void Physical_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            Task.Run(() => Add(e.Device));
        }

        /// <summary>
        /// Same handling as the physical termination handler: await termination and publish any
        /// exception.
        /// </summary>
        private async void Virtual_TerminateDevice(object sender, TerminateDeviceEventArgs e)
        {
            try
            {
                await TerminateDevice(e.Device).ConfigureAwait(false);
            }
            catch (Exception exe)
            {
                _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo { Exception = exe, Title = "GroupsSupervisorProvider: Unhandled exception in Virtual_TerminateDevice" });
            }
        }

        private void Virtual_NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e)
        {
            // Virtual discoveries, unlike physical ones, run Add synchronously on the raising
            // thread.
            Add(e.Device);
        }

        private void Virtual_NewDeviceFound(object sender, NewDeviceFoundEventArgs e)
        {
            Add(e.Device);
        }

        /// <summary>
        /// Every group is refreshed from the session first, so the empty-group check below sees
        /// member counts that reflect the applied session.
        /// </summary>
        private void OnSessionDataApplied()
        {
            foreach (GroupModel group in _safeGroups.Values)
            {
                group.RefreshFromSession();
            }

            DeactivateEmptyGroupsCore(_safeGroups.Values);
        }

        /// <summary>
        /// Cloned devices can change membership without a session refresh, so only the deactivation
        /// pass is run.
        /// </summary>
        private void OnSessionDeviceClonesApplied()
        {
            DeactivateEmptyGroupsCore(_safeGroups.Values);
        }

        /// <summary>
        /// Only groups that are activated and have zero members are switched off. For example, a
        /// group with MemberCount 0 and IsActivated true becomes inactive, while one with
        /// MemberCount 2 is left alone. Inactive groups are not written to.
        /// </summary>
        internal static void DeactivateEmptyGroupsCore(IEnumerable<IGroupActivationState> groups)
        {
            foreach (IGroupActivationState g in groups)
            {
                if (g.MemberCount == 0 && g.IsActivated)
                    g.IsActivated = false;
            }
        }

        private void Dispose(bool disposing)
        {
            // Guard that makes repeated Dispose calls do nothing after the first.
            if (_isDisposed)
                return;

            if (disposing)
            {
                // The device dictionaries are null if Start never ran, hence the null checks here
                // and for the locks below.
                if (_observers != null)
                {
                    foreach (KeyValuePair<IDevice, ExportLifetimeContext<DeviceGroupMembershipObserver>> kvp in _observers)
                    {
                        // Each observer is unhooked before its lifetime is disposed, so
                        // Group_Amended is not invoked on a provider being torn down.
                        kvp.Value.Value.Amended -= Group_Amended;
                        kvp.Value.Dispose();
                    }
                }

                if (_supervisors.Virtual != null)
                {
                    _supervisors.Virtual.NewDeviceFound -= Virtual_NewDeviceFound;
                    _supervisors.Virtual.NewFallbackDeviceFound -= Virtual_NewFallbackDeviceFound;
                    _supervisors.Virtual.TerminateDevice -= Virtual_TerminateDevice;
                }

                if (_supervisors.Physical != null)
                {
                    _supervisors.Physical.NewDeviceFound -= Physical_NewDeviceFound;
                    _supervisors.Physical.NewFallbackDeviceFound -= Physical_NewFallbackDeviceFound;
                    _supervisors.Physical.TerminateDevice -= Physical_TerminateDevice;
                }

                if (_deviceLocks != null)
                {
                    foreach (KeyValuePair<IDevice, SemaphoreSlim> kvp in _deviceLocks)
                    {
                        kvp.Value.Dispose();
                    }
                }

                // These subscriptions came from the constructor, so they are removed
                // unconditionally.
                _groupSessionInfoProvider.SessionDataApplied -= OnSessionDataApplied;
                _eventAggregator.GetEvent<SessionDeviceClonesAppliedEvent>().Unsubscribe(OnSessionDeviceClonesApplied);
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Methods
    }
}
