/*
 * Builds drive modules from each device's input channels and sorts them into two lists: active
 * when some output DSP routes from the channel, inactive otherwise. Start must run first. It
 * creates the routing observer, then queues an Add on _queue for every current and newly found
 * device, while terminated devices are removed directly. Add builds and sorts the modules and
 * hands them to the routing observer, whose callbacks move modules between the two lists and raise
 * the matching events. Both lists are shared state guarded by _padlock.
 */
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(IModulesObserver))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed internal class ModulesObserverProvider2 : IModulesObserver, IModulesObserverInternal, IDisposable
    {
        private readonly OnDemandBlockingCollection _queue;
        private readonly ExportFactory<InputChannelGroupMembership> _chanMemberShipAutoFac;
        private readonly GroupsContributionModelsCollection _groupsContribModels;
        private readonly object _padlock;
        private readonly List<DriveModule> _activeModules;
        private readonly List<DriveModule> _inactiveModules;
        private DriveModuleRoutingObserver _moduleObservers;
        private bool _isDisposedValue;
        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw a null reference.
        /// </summary>
        public event EventHandler<DriveModuleAddedEventArgs> ModuleAdded = delegate { };
        public event EventHandler<DriveModuleRemovedEventArgs> ModuleRemoved = delegate { };
        public event EventHandler<DriveModuleChannelAddedEventArgs> ModuleChannelAdded = delegate { };
        public event EventHandler<DriveModuleChannelRemovedEventArgs> ModuleChannelRemoved = delegate { };

        [ImportingConstructor]
        public ModulesObserverProvider2(ExportFactory<InputChannelGroupMembership> chanMemberShipAutoFac, GroupsContributionModelsCollection groupsContribModels)
        {
            _queue = new OnDemandBlockingCollection(nameof(ModulesObserverProvider2), 10000);
            _chanMemberShipAutoFac = chanMemberShipAutoFac;
            _groupsContribModels = groupsContribModels;
            _padlock = new object();
            _activeModules = new List<DriveModule>();
            _inactiveModules = new List<DriveModule>();
        }

        /// <summary>
        /// Exposes the list lock so callers can hold it while enumerating ActiveModules, which
        /// hands out the live list rather than a copy.
        /// </summary>
        public object SyncObject => _padlock;

        public IEnumerable<DriveModule> ActiveModules => _activeModules;

        private void RemoveModules(IDevice device)
        {
            lock (_padlock)
            {
                // The matches are copied with ToList so the list can be changed inside the loop
                // without breaking enumeration.
                var modules = _activeModules.Where(i => DeviceIdentity.AreSame(i.SourceDevice, device)).ToList();
                modules.ForEach(m =>
                {
                    if (_activeModules.Remove(m))
                    {
                        // A module is disposed and announced only if Remove actually found it in
                        // the list.
                        m.Dispose();
                        SafeGuiInvoker.TryInvoke(() => ModuleRemoved(this, new DriveModuleRemovedEventArgs { Module = m }));
                    }
                });
                // Inactive modules are disposed silently; ModuleRemoved is raised only for modules
                // that were active.
                _inactiveModules.Where(i => DeviceIdentity.AreSame(i.SourceDevice, device)).ToList().ForEach(m =>
                {
                    _inactiveModules.Remove(m);
                    m.Dispose();
                });
                // Also drops the device from the routing observer, which stays null until Start
                // has run.
                _moduleObservers?.Remove(device);
            }
        }

        public void Start(IDeviceSupervisorProvider provider)
        {
            // The observer must exist before any Add is queued below, because Add ends by calling
            // its Start.
            _moduleObservers = new DriveModuleRoutingObserver
            {
                AddModule = (m, dsp) =>
                {
                    // The list change happens under the lock, but the event is raised after the
                    // lock is released.
                    lock (_padlock)
                    {
                        _inactiveModules.Remove(m);
                        _activeModules.Add(m);
                    }
                    ModuleAdded(this, new DriveModuleAddedEventArgs { Module = m, AddedChannel = dsp });
                },
                RemoveModule = (m, dsp) =>
                {
                    lock (_padlock)
                    {
                        _activeModules.Remove(m);
                        _inactiveModules.Add(m);
                    }
                    ModuleRemoved(this, new DriveModuleRemovedEventArgs { Module = m, RemovedChannel = dsp });
                },
                ChannelAdded = (m, dsp) =>
                {
                    ModuleChannelAdded(this, new DriveModuleChannelAddedEventArgs { Module = m, AddedChannel = dsp });
                },
                ChannelRemoved = (m, dsp) =>
                {
                    ModuleChannelRemoved(this, new DriveModuleChannelRemovedEventArgs { Module = m, RemovedChannel = dsp });
                },
            };

            // Existing, new and fallback devices all go through the queue as deferred Add calls,
            // while termination calls RemoveModules at once inside the handler.
            provider.DevicesCopy.ForEach((IDevice d) => _queue.AddItem(() => Add(d)));
            provider.NewDeviceFound += (s, e) => _queue.AddItem(() => Add(e.Device));
            provider.NewFallbackDeviceFound += (s, e) => _queue.AddItem(() => Add(e.Device));
            provider.TerminateDevice += (s, e) => RemoveModules(e.Device);
        }

        private void Add(IDevice device)
        {
            lock (_padlock)
            {
                // A device object that already has modules in either list is skipped, so a device
                // reported twice is built only once.
                if (_activeModules.Concat(_inactiveModules).Any(i => i.SourceDevice == device)) return;
            }
            // Clears the modules of any device that DeviceIdentity.AreSame treats as this one, so
            // a re-reported device replaces its earlier entries.
            RemoveModules(device);
            List<DriveModule> discoveredDriveModules = new List<DriveModule>();
            foreach (var inputChannel in device.Layout.InputChannels)
            {
                // DSP input channels that are not direct-input models each get a fresh membership
                // export, bound only when CanBind allows it, plus their groups contribution model;
                // every other channel gets a plain module.
                if (!(inputChannel is IDanteDirectInputModel) && inputChannel is IInputDspModel)
                {
                    var groupMembershipAutofac = _chanMemberShipAutoFac.CreateExport();
                    if (InputChannelGroupMembership.CanBind(inputChannel)) groupMembershipAutofac.Value.Bind(inputChannel);
                    var groupsContribModel = _groupsContribModels.Fetch(inputChannel);

                    discoveredDriveModules.Add(new DriveModule(device, inputChannel, groupMembershipAutofac, groupsContribModel));
                }
                else
                {
                    discoveredDriveModules.Add(new DriveModule(device, inputChannel));
                }
            }

            //add modules
            var activeChannelModules = discoveredDriveModules.Join(
                device.Layout.OutputDsps,
                m => m.Input.ChannelNo,
                o => o.Route.Value,
                (m, o) => new { DriveModule = m, OutputChannel = o }).ToList();

            // The join above pairs each module with every output DSP whose route equals the
            // module's input channel number. For example, input 3 routed by outputs A and B gives
            // two pairs for one module, and the loop attaches both A and B to it.
            if (activeChannelModules.Any())
            {
                activeChannelModules.ForEach(x =>
                {
                    x.DriveModule.Add(x.OutputChannel);
                });

                // Distinct collapses the pairs back to modules, so a module with two routed
                // outputs is added and announced once.
                var activeButInactiveDriveModules = activeChannelModules.Select(m => m.DriveModule).Distinct().ToList();
                activeButInactiveDriveModules.ForEach(m =>
                {
                    lock (_padlock)
                    {
                        _activeModules.Add(m);
                    }
                    ModuleAdded(this, new DriveModuleAddedEventArgs { Module = m });
                });
            }

            // Modules with no routed output are what remains, and they are kept as inactive
            // without raising an event.
            var inActiveChannelModules = discoveredDriveModules.Except(activeChannelModules.Select(i => i.DriveModule)).ToList();
            lock (_padlock)
            {
                inActiveChannelModules.ForEach(m => _inactiveModules.Add(m));
            }

            // The observer receives every discovered module, active and inactive, together with
            // the device layout.
            _moduleObservers.Start(discoveredDriveModules, device.Layout);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposedValue)
            {
                if (disposing)
                {
                    // Each list is copied before its loop so removal during the loop is allowed;
                    // every module in either list is disposed, then the routing observer, and the
                    // flag makes later calls no-ops.
                    _activeModules.ToList().ForEach(m =>
                    {
                        if (_activeModules.Remove(m))
                        {
                            m.Dispose();
                        }
                    });
                    _inactiveModules.ToList().ForEach(m =>
                    {
                        if (_inactiveModules.Remove(m))
                        {
                            m.Dispose();
                        }
                    });
                    _moduleObservers?.Dispose();
                }
                _isDisposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
