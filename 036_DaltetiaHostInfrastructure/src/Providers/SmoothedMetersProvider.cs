/*
 * Lazily creates one smoothing meter for each MeterLevel model and returns that cached meter on
 * later calls. It also indexes the meters by output DSP and by input channel, so module and route
 * events can dispose of them. The constructor subscribes to module add and remove events, and to
 * RouteRemoved on modules that are already active. ModuleAdded hooks RouteRemoved for later
 * modules. A removed route disposes its output's meters, a removed module disposes its input's and
 * every output's meters, and Dispose releases whatever remains.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Data;
using Daltetia.Session;

namespace Daltetia.Host.Infrastructure.Providers {
    /// <summary>
    /// With the shared creation policy, the container hands out one provider instance, so the cache
    /// is common to all importers.
    /// </summary>
    [Export(typeof(ISmoothedMetersProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SmoothedMetersProvider : IDisposable, ISmoothedMetersProvider {
        /// <summary>
        /// Map of known DSP and corresponded smoother provider.
        /// </summary>
        private readonly ConcurrentDictionary<EntityBase, ISmoothedMeterLevel> _smoothedMeters;
        /// <summary>
        /// Each list holds the meters created for that DSP and is emptied and removed when its
        /// route or module goes away.
        /// </summary>
        private readonly ConcurrentDictionary<IOutputDspModel, List<ISmoothedMeterLevel>> _outputDspIndex;
        private readonly ConcurrentDictionary<IInputChannel, List<ISmoothedMeterLevel>> _inputDspIndex;
        private bool _disposed;

        [ImportingConstructor]
        public SmoothedMetersProvider(DriveModulesObserverProvider modulesObserver) {
            _smoothedMeters = new ConcurrentDictionary<EntityBase, ISmoothedMeterLevel>();
            _outputDspIndex = new ConcurrentDictionary<IOutputDspModel, List<ISmoothedMeterLevel>>();
            _inputDspIndex = new ConcurrentDictionary<IInputChannel, List<ISmoothedMeterLevel>>();

            modulesObserver.Physical.ModuleAdded += Physical_ModuleAdded;
            modulesObserver.Physical.ModuleRemoved += Physical_ModuleRemoved;
            // Only modules active at construction are hooked here; modules added later are hooked
            // in Physical_ModuleAdded.
            modulesObserver.Physical.ActiveModules.ToList().ForEach(x => x.RouteRemoved += RouteRemoved);
        }

        public ISmoothedMeterLevel FetchGainMeter(IOutputDspModel dsp) {
            // Single throws when the DSP has no MeterLevel value or more than one.
            var meterModel = dsp.Values.OfType<MeterLevel>().Single();
            // The cache is keyed by the meter model, so repeated calls for the same DSP return the
            // same smoother.
            if(_smoothedMeters.TryGetValue(meterModel, out ISmoothedMeterLevel meter)) return meter;

            meter = CreateSmoother(meterModel, dsp.Device);
            _smoothedMeters.TryAdd(meterModel, meter);

            // add to index
            if(_outputDspIndex.TryGetValue(dsp, out List<ISmoothedMeterLevel> meters)) {
                meters.Add(meter);
            } else {
                // The first meter for a DSP creates its index list.
                _outputDspIndex.TryAdd(dsp, new List<ISmoothedMeterLevel>(new[] { meter }));
            }

            return meter;
        }

        public ISmoothedMeterLevel FetchGainMeter(IInputChannel channel) {
            // A channel that is not an input DSP model has no meter and is rejected.
            if(!(channel is IInputDspModel inputDSP)) {
                throw new InvalidOperationException(Properties.TechnicalMessages.MetersNotSupportedExMsg);
            }

            var meterModel = inputDSP.Values.OfType<MeterLevel>().Single();
            if(_smoothedMeters.TryGetValue(meterModel, out ISmoothedMeterLevel meter)) return meter;

            meter = CreateSmoother(meterModel, channel.Device);
            _smoothedMeters.TryAdd(meterModel, meter);

            // add to index
            if(_inputDspIndex.TryGetValue(channel, out List<ISmoothedMeterLevel> meters)) {
                meters.Add(meter);
            } else {
                _inputDspIndex.TryAdd(channel, new List<ISmoothedMeterLevel>(new[] { meter }));
            }

            return meter;
        }

        private static ISmoothedMeterLevel CreateSmoother(MeterLevel meterModel, object device) {
            // A virtual device gets a dummy smoother unless a debugger is attached or the session
            // is in debug mode.
            if(device is Daltetia.IO.IVirtualDevice
                && !Debugger.IsAttached && !CurrentSessionConfiguration.IsDebugMode) {
                return new DummyGainSmoothedMeterProvider();
            }

            return new GainSmoothedMeterProvider(meterModel);
        }

        private void RouteRemoved(object sender, OuputDspRemovedEventArgs e) {
            if(_outputDspIndex.TryGetValue(e.OutputDsp, out List<ISmoothedMeterLevel> meters)) {
                // Each meter is disposed, its cache entries are removed by value, and then the
                // index entry is dropped, so a later fetch creates a fresh smoother.
                meters.ForEach(i => (i as IDisposable)?.Dispose());
                _smoothedMeters.Where(x => meters.Contains(x.Value)).ToList().ForEach(x => _smoothedMeters.TryRemove(x.Key, out _));
                meters.Clear();
                _outputDspIndex.TryRemove(e.OutputDsp, out _);
            }
        }

        private void Physical_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e) {
            // Outputs are swept whether or not the module's input has an index entry.
            if(_inputDspIndex.TryGetValue(e.Module.Input, out List<ISmoothedMeterLevel> meters)) {
                meters.ForEach(i => (i as IDisposable)?.Dispose());
                _smoothedMeters.Where(x => meters.Contains(x.Value)).ToList().ForEach(x => _smoothedMeters.TryRemove(x.Key, out _));
                meters.Clear();
                _inputDspIndex.TryRemove(e.Module.Input, out _);
            }

            // Every output of the removed module is swept the same way as in RouteRemoved.
            e.Module.Outputs.ToList().ForEach(o => {
                if(_outputDspIndex.TryGetValue(o, out List<ISmoothedMeterLevel> outputMeters)) {
                    outputMeters.ForEach(i => (i as IDisposable)?.Dispose());
                    _smoothedMeters.Where(x => outputMeters.Contains(x.Value)).ToList().ForEach(x => _smoothedMeters.TryRemove(x.Key, out _));
                    outputMeters.Clear();
                    _outputDspIndex.TryRemove(o, out _);
                }
            });
        }

        /// <summary>
        /// An empty list is enough: it lets a later removal find the input.
        /// </summary>
        private void Physical_ModuleAdded(object sender, DriveModuleAddedEventArgs e) {
            // TryAdd keeps an existing list if the input is already indexed.
            _inputDspIndex.TryAdd(e.Module.Input, new List<ISmoothedMeterLevel>());
            // Removing the handler before adding it leaves a single subscription even when the
            // same module is added again.
            e.Module.RouteRemoved -= RouteRemoved;
            e.Module.RouteRemoved += RouteRemoved;
        }

        private void Dispose(bool disposing) {
            if(!_disposed) {
                // The indexes are cleared first, then every cached smoother is disposed; the flag
                // turns later calls into no-ops.
                _outputDspIndex.Clear();
                _inputDspIndex.Clear();

                _smoothedMeters.ToList().ForEach(x => (x.Value as IDisposable)?.Dispose());
                _smoothedMeters.Clear();

                _disposed = true;
            }
        }

        ~SmoothedMetersProvider() {
            // The finalizer runs the same cleanup path as Dispose.
            Dispose(disposing: false);
        }

        public void Dispose() {
            Dispose(disposing: true);
        }
    }
}
