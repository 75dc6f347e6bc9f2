/*
 * Simulates live device readings. For a destination device, a host builds one action for each
 * metering or protection entity in the device's layout. Each action feeds a random or mostly fixed
 * payload into that entity's inbound scalar binding. Once started, the host runs all its actions
 * every 200 milliseconds on a background task until its token is cancelled. The provider keeps one
 * host per destination and replaces it when Forward is called again. It removes and disposes the
 * host when the device raises Terminated.
 */
using Daltetia.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    internal sealed class DeviceValueForwardingRandomProvider : IDeviceCurrentStateForwardingProvider
    {
        /// <summary>
        /// Owns the action list and the cancellation source for one destination device; the actions
        /// are built once in the constructor and the same list is replayed on each tick.
        /// </summary>
        sealed class Host : IDisposable
        {
            bool disposedValue;
            private readonly Random _randy;
            private readonly List<Action> _actions;
            private CancellationTokenSource _cts;
            public Host(IDevice destination)
            {
               

                // The host listens for termination itself, so its loop is cancelled even apart
                // from the provider's own handler.
                destination.Terminated += Destination_Terminated1;                

                // Meter levels are gathered from the input channels that are DSP models and from
                // every output DSP.
                List<MeterLevel> entities= new List<MeterLevel>();
                List<IInputDspModel> inputDsps = new List<IInputDspModel>(destination.Layout.InputChannels.OfType<IInputDspModel>());
                inputDsps.ForEach(i => entities.AddRange(i.Values.OfType<MeterLevel>()));
                List<IOutputDspModel> outputDsps = new List<IOutputDspModel>(destination.Layout.OutputDsps);
                outputDsps.ForEach(i => entities.AddRange(i.Values.OfType<MeterLevel>()));
                _randy = new Random();
                _actions = new List<Action>();
                entities.ForEach(i =>
                {
                    // The cast requires each entity's inbound binding to be a scalar binding; any
                    // other type throws InvalidCastException while the host is being built.
                    var binding = (IInboundScalarBinding)i.InboundBinding;
                    Action a = new Action(() => 
                    {
                        // Next excludes its upper bound, so payloads range from -26000 to 8999.
                        binding.Parse(new GarsanixScalarMessageEventArgs() { Payload = (short)_randy.Next(-26000, 9000) });
                    });
                    _actions.Add(a);
                });
               

                List<AmpClip> ampClips = new List<AmpClip>(destination.Layout.AllEntities.OfType<AmpClip>());
                ampClips.ForEach(i =>
                {
                    // Every amp clip uses the legal range of the first amp clip found.
                    var constraints = (EntityLegalRange)ampClips.First().Contraints;
                    var binding = (IInboundScalarBinding)i.InboundBinding;
                    Action a = new Action(() =>
                    {
                        // Next(0, 20) > 17 means 18 or 19, so about one tick in ten reports
                        // GarsanixUpper. The other ticks report GarsanixLower.
                        if (_randy.Next(0, 20) > 17)
                            binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)constraints.GarsanixUpper });
                        else
                            binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)constraints.GarsanixLower });
                    });
                    _actions.Add(a);
                });


                List<AmpProtectionGainReduction> agrs = new List<AmpProtectionGainReduction>(destination.Layout.AllEntities.OfType<AmpProtectionGainReduction>());
                if (agrs.Count > 0)
                {
                    // One legal range is read from the first entry and shared by all these
                    // entities; the Count check keeps First from throwing on an empty list.
                    var constraints = (EntityLegalRange)agrs.First().Contraints;
                    agrs.ForEach(i =>
                    {                        
                        var binding = (IInboundScalarBinding)i.InboundBinding;
                        Action a = new Action(() =>
                        {
                            // About one tick in ten picks a value in [GarsanixLower, GarsanixUpper),
                            // since the upper bound is excluded. The other ticks report
                            // GarsanixUpper.
                            if (_randy.Next(0, 20) > 17)
                                binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper)});
                            else
                                binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)constraints.GarsanixUpper });
                        });
                        _actions.Add(a);
                    });
                }


                List<DriverProtect> dpgs = new List<DriverProtect>(destination.Layout.AllEntities.OfType<DriverProtect>());
                if (dpgs.Count > 0)
                {
                    // One legal range, taken from the first driver-protect entity, is shared by
                    // all of them.
                    var constraints = (EntityLegalRange)dpgs.First().Contraints;
                    dpgs.ForEach(i =>
                    {                        
                        var binding = (IInboundScalarBinding)i.InboundBinding;
                        Action a = new Action(() =>
                        {
                            // Next(0, 20) > 15 holds for 16 to 19, so about one tick in five picks
                            // a value in [GarsanixLower, GarsanixUpper); the other ticks report
                            // GarsanixUpper.
                            if (_randy.Next(0, 20) > 15)
                                binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper) });
                            else
                                binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)constraints.GarsanixUpper });
                        });
                        _actions.Add(a);
                    });
                }


                List<LimitThermalGainReduction> ltgrs = new List<LimitThermalGainReduction>(destination.Layout.AllEntities.OfType<LimitThermalGainReduction>());
                ltgrs.ForEach(i =>
                {
                    var binding = (IInboundScalarBinding)i.InboundBinding;
                    Action a = new Action(() =>
                    {
                        // Reports 1 on about one tick in ten (18 or 19 out of 0 to 19), and 0
                        // otherwise.
                        binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)(_randy.Next(0, 20) > 17 ? 1 : 0) });
                    });
                    _actions.Add(a);
                });


                List<LimitExcursionGainReduction> legs = new List<LimitExcursionGainReduction>(destination.Layout.AllEntities.OfType<LimitExcursionGainReduction>());
                legs.ForEach(i =>
                {
                    var binding = (IInboundScalarBinding)i.InboundBinding;
                    Action a = new Action(() =>
                    {
                        // A threshold of 15 makes 1 appear on about one tick in five.
                        binding.Parse(new GarsanixScalarMessageEventArgs { Payload = (short)(_randy.Next(0, 20) > 15 ? 1 : 0) });
                    });
                    _actions.Add(a);
                });
            }

            /// <summary>
            /// Cancels and disposes the current token source when the device terminates; if Start
            /// was never called, nothing happens.
            /// </summary>
            private void Destination_Terminated1(object sender, EventArgs e)
            {
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }
            }

            public void Start()
            {
                // Each Start creates a fresh token source, which Stop and the termination handler
                // later cancel.
                _cts = new CancellationTokenSource();
                Task.Factory.StartNew(() => Ping(_cts.Token), _cts.Token);
            }

            private async Task Ping(CancellationToken token)
            {
                // Task.Delay is not given the token, so a cancel during the wait still lets one
                // more round of actions run before the loop ends.
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(200);
                    // Actions run in list order on the same task, so a slow binding delays the
                    // whole tick.
                    _actions.ForEach(a => a());
                }
            }

            /// <summary>
            /// Cancelling ends the Ping loop; the source is disposed at once, and a later Start
            /// creates a new one.
            /// </summary>
            public void Stop()
            {
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }
            }

            /// <summary>
            /// disposedValue makes every Dispose call after the first do nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        Stop();
                    }
                    disposedValue = true;
                }
            }
            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Keyed by destination device, with at most one live host per device.
        /// </summary>
        private readonly ConcurrentDictionary<IDevice, Host> _forwardingHosts;

        public DeviceValueForwardingRandomProvider()
        {
            _forwardingHosts = new ConcurrentDictionary<IDevice, Host>();
        }

        public void Forward(IDevice source, IDevice destination, DeviceCurrentStateForwardingOptions options)
        {
            if (destination is null) throw new ArgumentNullException(nameof(destination));
            if (options is null) throw new ArgumentNullException(nameof(options));
            // Removing the handler before adding it keeps exactly one subscription per device,
            // however often Forward is called for it.
            destination.Terminated -= Destination_Terminated;
            destination.Terminated += Destination_Terminated;

            // The host is fully built before the dictionary update, so its actions are ready when
            // Start is called.
            Host host = new Host(destination);
            // If the device already has a host, the stored one is disposed and replaced.
            _forwardingHosts.AddOrUpdate(destination, host, (d, old) => { old.Dispose(); return host; });
            host.Start();
        }

        /// <summary>
        /// Unhooks itself, drops the device's host from the dictionary and disposes it, which stops
        /// its loop.
        /// </summary>
        private void Destination_Terminated(object sender, EventArgs e)
        {
            ((IDevice)sender).Terminated -= Destination_Terminated;
            _forwardingHosts.TryRemove((IDevice)sender, out Host host);
            host.Dispose();
        }

        public void StopForwarding(IDevice destination)
        {
            // The indexer throws KeyNotFoundException for a device that was never forwarded or has
            // already terminated; the stopped host stays in the dictionary until Forward replaces
            // it or the device terminates.
            _forwardingHosts[destination].Stop();
        }
    }
}
