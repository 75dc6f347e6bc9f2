/*
 * Simulates live device readings by feeding random values into a destination device's inbound
 * bindings. Forward creates one Host per destination and keeps it in a concurrent dictionary. When
 * the Host is built, it creates one action for each meter and protection entity in the
 * destination's layout. Once started, a background loop runs every action every 200 milliseconds.
 * StopForwarding and a repeated Forward act on the tracked Host, and the destination's Terminated
 * event removes and disposes it. Both the provider and the Host subscribe to Terminated, so
 * termination cancels the loop from either side.
 */
#nullable enable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
    internal sealed class DeviceValueForwardingRandomProvider : IDeviceCurrentStateForwardingProvider
    {
        /// <summary>
        /// One host per destination; a second Forward for the same device restarts the host that
        /// is already tracked here.
        /// </summary>
        private readonly ConcurrentDictionary<IDevice, Host> _forwardingHosts;


        public DeviceValueForwardingRandomProvider()
        {
            _forwardingHosts = new ConcurrentDictionary<IDevice, Host>();
        }


        /// <summary>
        /// Only destination and options are checked for null. A destination already in the
        /// dictionary is restarted with a fresh cancellation source, but its actions are not
        /// rebuilt, so the entities found on the first call are the ones that keep receiving
        /// values.
        /// </summary>
        public void Forward(IDevice source, IDevice destination, DeviceCurrentStateForwardingOptions options)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (_forwardingHosts.TryGetValue(destination, out Host existing))
            {
                existing.Stop();
                existing.Start();
                return;
            }

            // This line is reached only for an untracked destination, because tracked ones return
            // early above, so the provider's handler is added once per tracked device.
            destination.Terminated += Destination_Terminated;
            var host = new Host(destination);
            _ = _forwardingHosts.TryAdd(destination, host);
            host.Start();
        }

        /// <summary>
        /// Unsubscribes, then removes and disposes the Host, which stops its loop. If the device is
        /// not tracked, TryRemove leaves host null and the null-conditional call skips Dispose.
        /// </summary>
        private void Destination_Terminated(object sender, EventArgs e)
        {
            (sender as IDevice).Terminated -= Destination_Terminated;
            _ = _forwardingHosts.TryRemove(sender as IDevice, out Host host);
            host?.Dispose();
        }


        /// <summary>
        /// Uses the indexer, so a destination that was never forwarded, or was already removed on
        /// termination, throws KeyNotFoundException. The entry stays in the dictionary, so a later
        /// Forward restarts the same Host.
        /// </summary>
        public void StopForwarding(IDevice destination) => _forwardingHosts[destination].Stop();


        /// <summary>
        /// Owns the simulated updates for one device and the cancellation source of its running
        /// loop. Start and Stop can alternate any number of times because each Start creates a new
        /// source.
        /// </summary>
        private sealed class Host : IDisposable
        {
            /// <summary>
            /// Guards Dispose(bool) so that repeated Dispose calls return without touching the
            /// cancellation source again.
            /// </summary>
            private bool disposedValue;
            /// <summary>
            /// One Random instance shared by every action built in the constructor.
            /// </summary>
            private readonly Random _randy;
            private readonly List<Action> _actions;
            private CancellationTokenSource _cts;


            public Host(IDevice destination)
            {
                destination.Terminated += Destination_Terminated;

                // Meter levels are collected from input channels that are DSP models and from
                // every output DSP, selected by value type rather than by entity name.
                var meters = new List<MeterLevel>();
                var inputDsp = destination.Layout.InputChannels.OfType<IInputDspModel>().ToList();
                inputDsp.ForEach(i => meters.AddRange(i.Values.OfType<MeterLevel>()));

                var outputDsp = destination.Layout.OutputDsps.ToList();
                outputDsp.ForEach(i => meters.AddRange(i.Values.OfType<MeterLevel>()));

                _randy = new Random();
                _actions = new List<Action>();
                // Each meter payload is drawn uniformly from -26000 up to 8999, because
                // Random.Next excludes its upper bound. That range fits in a short, so the cast
                // never wraps.
                meters.ForEach(i =>
                {
                    // This is a direct cast, so a meter whose binding is not scalar throws
                    // InvalidCastException here and the Host is never created.
                    var input = (IInboundScalarBinding)i.InboundBinding;
                    var action = new Action(() => input.Parse(new GarsanixScalarMessageEventArgs
                    {
                        Payload = (short)_randy.Next(-26000, 9000)
                    }));
                    _actions.Add(action);
                });

                var ampClips = destination.Layout.AllEntities.OfType<AmpClip>().ToList();
                ampClips.ForEach(i =>
                {
                    // Every clip action reads the range of the first clip in the list. Next(0, 20)
                    // > 17 holds only for 18 and 19, so about one tick in ten reports the upper
                    // bound and the rest report the lower bound.
                    var constraints = (EntityLegalRange)ampClips.First().Contraints;
                    var input = (IInboundScalarBinding)i.InboundBinding;
                    var action = new Action(() =>
                    {
                        if (_randy.Next(0, 20) > 17)
                        {
                            input.Parse(new GarsanixScalarMessageEventArgs
                            {
                                Payload = (short)constraints.GarsanixUpper
                            });
                        }
                        else
                        {
                            input.Parse(new GarsanixScalarMessageEventArgs
                            {
                                Payload = (short)constraints.GarsanixLower
                            });
                        }
                    });
                    _actions.Add(action);
                });

                var ampPGR = destination.Layout.AllEntities.OfType<AmpProtectionGainReduction>().ToList();
                // The Count check guards First, which would throw on an empty list. Here the range
                // is read once and shared by all entities of this type.
                if (ampPGR.Count > 0)
                {
                    var constraints = (EntityLegalRange)ampPGR.First().Contraints;
                    ampPGR.ForEach(i =>
                    {
                        var input = (IInboundScalarBinding)i.InboundBinding;
                        var action = new Action(() =>
                        {
                            // Two draws in twenty (18 or 19) send a random value from the lower
                            // bound up to one below the upper bound; all other draws report the
                            // upper bound.
                            if (_randy.Next(0, 20) > 17)
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper)
                                });
                            }
                            else
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)constraints.GarsanixUpper
                                });
                            }
                        });
                        _actions.Add(action);
                    });
                }

                var driverProtect = destination.Layout.AllEntities.OfType<DriverProtect>().ToList();
                if (driverProtect.Count > 0)
                {
                    var constraints = (EntityLegalRange)driverProtect.First().Contraints;
                    driverProtect.ForEach(i =>
                    {
                        var input = (IInboundScalarBinding)i.InboundBinding;
                        var action = new Action(() =>
                        {
                            // The threshold here is 15, so draws 16 to 19 give a random in-range
                            // value, four times in twenty, about 20 percent of ticks.
                            if (_randy.Next(0, 20) > 15)
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper)
                                });
                            }
                            else
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)constraints.GarsanixUpper
                                });
                            }
                        });
                        _actions.Add(action);
                    });
                }

                var thermalPGR = destination.Layout.AllEntities.OfType<LimitThermalGainReduction>().ToList();
                if (thermalPGR.Count > 0)
                {
                    var constraints = (EntityLegalRange)thermalPGR.First().Contraints;
                    thermalPGR.ForEach(i =>
                    {
                        var input = (IInboundScalarBinding)i.InboundBinding;
                        var action = new Action(() =>
                        {
                            // Same odds as the amp protection block: a random in-range value on
                            // about 10 percent of ticks, and the upper bound otherwise.
                            if (_randy.Next(0, 20) > 17)
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper)
                                });
                            }
                            else
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)constraints.GarsanixUpper
                                });
                            }
                        });
                        _actions.Add(action);
                    });
                }

                var excursionPGR = destination.Layout.AllEntities.OfType<LimitExcursionGainReduction>().ToList();
                if (excursionPGR.Count > 0)
                {
                    var constraints = (EntityLegalRange)excursionPGR.First().Contraints;
                    excursionPGR.ForEach(i =>
                    {
                        var input = (IInboundScalarBinding)i.InboundBinding;
                        var action = new Action(() =>
                        {
                            // Like driver protection, random values appear on draws 16 to 19,
                            // about one tick in five.
                            if (_randy.Next(0, 20) > 15)
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)_randy.Next(constraints.GarsanixLower, constraints.GarsanixUpper)
                                });
                            }
                            else
                            {
                                input.Parse(new GarsanixScalarMessageEventArgs
                                {
                                    Payload = (short)constraints.GarsanixUpper
                                });
                            }
                        });
                        _actions.Add(action);
                    });
                }
            }

            /// <summary>
            /// Cancels and disposes only when a source exists and has not yet been cancelled, so a
            /// termination that follows Stop does nothing.
            /// </summary>
            private void Destination_Terminated(object sender, EventArgs e)
            {
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                    _cts.Dispose();
                }
            }


            public void Start()
            {
                // The new source replaces the reference to any earlier one. An earlier loop ends
                // only if its source was cancelled first, which is why Forward calls Stop before
                // Start.
                _cts = new CancellationTokenSource();
                // The async lambda makes StartNew return a Task<Task>, which is discarded. The
                // token only prevents the delegate from starting if it is already cancelled; the
                // running loop stops by polling the token.
                _ = Task.Factory.StartNew(async () => await Ping(_cts.Token), _cts.Token);
            }

            private async Task Ping(CancellationToken token)
            {
                // The token is checked only between rounds. A cancellation during the delay still
                // lets one more round of actions run once the delay ends.
                while (!token.IsCancellationRequested)
                {
                    // The loop waits before the first round, so the first values arrive about 200
                    // ms after Start.
                    await Task.Delay(200);
                    _actions.ForEach(a => a.Invoke());
                }
            }


            /// <summary>
            /// Cancels first so that the loop sees the request, then disposes the source. The loop
            /// holds only the token, which stays readable after disposal.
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
            /// Marks the Host disposed after stopping it, so later calls skip Stop entirely.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        // Dispose managed state (managed objects)
                        Stop();
                    }

                    disposedValue = true;
                }
            }

            public void Dispose()
            {
                // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
