/*
 * Keeps drive modules' output lists in step with the routing of one device's output DSPs. Start
 * creates a RouteMonitor per output DSP, and each monitor listens to its DSP's RouteSource and,
 * for bridged DSPs, to the AmpBridge. On a change the monitor calls back into RemoveOutput,
 * AddOutput or Move. Those update the modules, then raise AddModule, RemoveModule, ChannelAdded or
 * ChannelRemoved, which are invoked without null checks and so must be assigned before any routing
 * change arrives. Remove and Dispose unhook the monitors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class DriveModuleRoutingObserver : IDisposable
    {
        private delegate void AddDsp(IOutputDspModel dsp, DriveModule destination);
        private delegate void MoveDsp(DriveModule source, DriveModule destination, IOutputDspModel dsp);
        private delegate void RemoveDsp(IOutputDspModel dsp, DriveModule source);

        /// <summary>
        /// Watches one output DSP and reacts by calling the delegates supplied by the outer
        /// observer.
        /// </summary>
        private sealed class RouteMonitor : IDisposable
        {
            readonly IOutputDspModel _dsp1;
            readonly AmpBridge _bridger;
            readonly IOutputDspModel _partnerDsp;
            readonly RemoveDsp _remove;
            readonly AddDsp _add;
            readonly MoveDsp _move;
            readonly RouteSource _router;
            readonly List<DriveModule> _modules;

            bool _isDisposed;

            public IDevice Device { get; }

            public RouteMonitor(IDevice device, IOutputDspModel dsp, IEnumerable<DriveModule> modules, MoveDsp move, AddDsp add, RemoveDsp remove)
            {
                // ToList copies the modules, so changes to the caller's list after construction
                // are not seen, and Dispose clears only this copy.
                _modules = modules.ToList();

                Device = device;
                _dsp1 = dsp;

                _remove = remove;
                _add = add;
                _move = move;

                // Single throws unless the DSP's values hold exactly one RouteSource.
                _router = _dsp1.Values.OfType<RouteSource>().Single();
                _router.PropertyChanged += Router_PropertyChanged;
            }

            void Router_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "Value")
                    return;

                // A route value of 0 is handled as unrouted, and the DSP is taken out of whichever
                // module currently lists it.
                if (_router.Value == 0)
                {
                    var module = _modules.FirstOrDefault(m => m.Outputs.Contains(_dsp1));
                    // can't unroute something that isnt even being rendered
                    if (module != null)
                        _remove(_dsp1, module);
                }
                else
                {
                    var currentModule = _modules.FirstOrDefault(m => m.Outputs.Contains(_dsp1));
                    // If the DSP sits in the module whose input is 2 and the value becomes 5, Move
                    // shifts it to the module whose input is 5. If it sits in none, it is added
                    // there. First throws when no module has the requested input channel.
                    var routedModule = _modules.First(m => m.Input.ChannelNo == _router.Value);

                    if (currentModule == null)
                        _add(_dsp1, routedModule);
                    else
                        _move(currentModule, routedModule, _dsp1);
                }
            }


            /// <summary>
            /// Chains to the plain constructor, so the master DSP's route listener is attached as
            /// well. It then listens to the single AmpBridge among the bridge values. This monitor
            /// does not watch the partner DSP's route.
            /// </summary>
            public RouteMonitor(IDevice device, IOutputDspModel masterDsp, IOutputDspModel partnerDsp, IEnumerable<EntityBase> bridgeEntities, IEnumerable<DriveModule> modules, MoveDsp move, AddDsp add, RemoveDsp remove)
                : this(device, masterDsp, modules, move, add, remove)
            {
                _bridger = bridgeEntities.OfType<AmpBridge>().Single();
                _partnerDsp = partnerDsp;
                _bridger.PropertyChanged += Bridger_PropertyChanged;
            }

            void Bridger_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != "Value")
                    return;

                // Bridging on takes the partner DSP out of its module. Bridging off puts it back
                // into the module whose input matches the partner's own route value, and does
                // nothing when none matches.
                if (_bridger.Value)
                {
                    var partnerModule = _modules.FirstOrDefault(m => m.Outputs.ToList().Contains(_partnerDsp));
                    if (partnerModule != null)
                        _remove(_partnerDsp, partnerModule);
                }
                else
                {
                    var partnerModule = _modules.FirstOrDefault(m => m.Input.ChannelNo == _partnerDsp.Route.Value);
                    if (partnerModule != null)
                        _add(_partnerDsp, partnerModule);
                }
            }

            #region IDisposable

            /// <summary>
            /// Detaches the handlers so the entities stop calling into this monitor. _bridger is
            /// null for monitors made by the plain constructor.
            /// </summary>
            void Dispose(bool disposing)
            {
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        _router.PropertyChanged -= Router_PropertyChanged;
                        if (_bridger != null)
                        {
                            _bridger.PropertyChanged -= Bridger_PropertyChanged;
                        }
                        _modules.Clear();
                    }
                    _isDisposed = true;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        readonly List<RouteMonitor> _monitors;

        /// <summary>
        /// Raised after a module's output list has changed, each with the module and the DSP
        /// involved.
        /// </summary>
        internal Action<DriveModule, IOutputDspModel> AddModule, RemoveModule, ChannelRemoved, ChannelAdded;

        public DriveModuleRoutingObserver()
        {
            _monitors = new List<RouteMonitor>();
        }

        /// <summary>
        /// All modules must share one source device, or ArgumentException is thrown. Each call adds
        /// monitors to those already held, and Remove(device) drops them.
        /// </summary>
        internal void Start(List<DriveModule> modules, IDeviceModelLayout layout)
        {
            var moduleGroups = modules.GroupBy(i => i.SourceDevice).ToList();
            if (moduleGroups.Count != 1)
                throw new ArgumentException();

            var device = moduleGroups.First().Key;

            var outputChannels = layout.OutputDsps.ToList();
            foreach (var dsp in layout.OutputDsps)
            {
                if (dsp.BridgeConfiguration.IsEnabled)
                {
                    _monitors.Add(new RouteMonitor(device, dsp, dsp.BridgeConfiguration.PartnerChannel, dsp.BridgeConfiguration.Values, modules, Move, AddOutput, RemoveOutput));
                }
                else
                {
                    _monitors.Add(new RouteMonitor(device, dsp, modules, Move, AddOutput, RemoveOutput));
                }
                outputChannels.Remove(dsp);
            }
            _monitors.AddRange(outputChannels.Select(outputChannel => new RouteMonitor(device, outputChannel, modules, Move, AddOutput, RemoveOutput)));
        }

        internal void Remove(IDevice device)
        {
            // Matches devices through DeviceIdentity.AreSame. The ToList snapshot lets the loop
            // remove entries from _monitors safely.
            var matches = _monitors.Where(i => DeviceIdentity.AreSame(i.Device, device)).ToList();
            foreach (var monitor in matches)
            {
                monitor.Dispose();
                _monitors.Remove(monitor);
            }
        }

        void RemoveOutput(IOutputDspModel dsp, DriveModule source)
        {
            // The count is read before removal. A module with exactly one output becomes empty and
            // is reported through RemoveModule. For example, 3 outputs leave 2, which raises
            // ChannelRemoved. A module that did not list the DSP and had no outputs raises
            // nothing.
            var needsModuleRemoved = source.Outputs.Count() == 1;
            source.Remove(dsp);
            if (needsModuleRemoved)
            {
                RemoveModule(source, dsp);
            }
            else if (source.Outputs.Count() > 0)
            {
                ChannelRemoved(source, dsp);
            }
        }

        void AddOutput(IOutputDspModel dsp, DriveModule destination)
        {
            // An empty destination gains its first output and is reported through AddModule. Any
            // other destination gets ChannelAdded.
            var needsModuleAdded = !destination.Outputs.Any();
            destination.Add(dsp);
            if (needsModuleAdded)
            {
                AddModule(destination, dsp);
            }
            else
            {
                ChannelAdded(destination, dsp);
            }
        }

        void Move(DriveModule source, DriveModule destination, IOutputDspModel dsp)
        {
            // Both counts are read before either list changes. Move raises only the module-level
            // actions, never ChannelAdded or ChannelRemoved. Moving from a one-output module into
            // an empty one raises RemoveModule and then AddModule. Moving from a two-output module
            // into a non-empty one raises nothing.
            var needsModuleRemoved = source.Outputs.Count() == 1;
            var needsModuleAdded = !destination.Outputs.Any();
            source.Remove(dsp);
            destination.Add(dsp);
            if (needsModuleRemoved)
            {
                RemoveModule(source, dsp);
            }
            if (needsModuleAdded)
            {
                AddModule(destination, dsp);
            }
        }

        #region IDisposable

        bool _isDisposed;

        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Disposes each monitor from a copy, then clears the list.
                    foreach (var monitor in _monitors.ToList())
                    {
                        monitor.Dispose();
                    }
                    _monitors.Clear();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
