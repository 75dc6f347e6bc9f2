/*
 * Turns one device layout into two parallel action lists: update closures that write a fresh
 * payload into each meter's inbound binding, and idle closures that write a fixed resting payload.
 * Create decides once whether envelopes are in play and builds shared input and output players
 * offset by the configured lag. It then calls Append for the level and gain-reduction meter types
 * and AppendFlag for the two limiter flags. Each meter gets one reusable args object, shared by
 * its update and idle closures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;
using Daltetia.Dbug;
using Daltetia.Host.Infrastructure;

namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Builds the per-meter value generator actions that <see cref="GenerateMeterNoiseProvider"/> drives on
    /// its scheduler-driven tick. For each meter in the device the factory:
    /// <list type="number">
    /// <item>Looks up the meter's min/max from the device debug info.</item>
    /// <item>Picks an <see cref="IMeterValueSource"/>: <see cref="RandomMeterValueSource"/> when
    /// envelopes are unavailable or disabled, otherwise the right envelope-driven source per meter.</item>
    /// <item>Writes the resulting payload into the <c>InboundBinding</c>.</item>
    /// </list>
    /// When envelopes are in use, the driver-protect meters follow
    /// <see cref="MeterEnvelopeConfig.DriverProtectMode"/>:
    /// <list type="bullet">
    /// <item><b>UniformRandom</b> - every driver-protect meter random (the default).</item>
    /// <item><b>MostlyIdle</b> - every driver-protect meter random but with an 80%-idle weighting.</item>
    /// <item><b>GatedEnvelope</b> - envelope-driven driver-protect meters that stay idle until the envelope
    /// rises above <see cref="MeterEnvelopeConfig.GainReductionGateThreshold"/>.</item>
    /// <item><b>Off</b> - pin every driver-protect meter at its idle payload.</item>
    /// </list>
    /// </summary>
    internal sealed class MeterNoiseGeneratorFactory
    {
        public MeterNoiseActions Create(IDeviceModelLayout device,
                                        Random randy,
                                        MeterEnvelopePlaybackSettings settings,
                                        MeterEnvelopeLibrary library)
        {
            // Append and AppendFlag add one update and one idle closure per meter they handle, so
            // Idle covers every meter Update drives.
            var updateActions = new List<Action>();
            var idleActions   = new List<Action>();
            var deviceDebugInfoProvider = new DeviceDebugInfoProvider();
            var config = library.Config;

            var outputMeters = CollectOutputMeters(device);
            // Envelopes are used only when the library holds tracks and full-random metering is
            // off; otherwise every level, amp-protection and driver-protect meter is uniformly
            // random and both players stay null.
            bool useEnvelopes = library.HasTracks && !settings.FullRandomMetering;

            // ── Player topology ──────────────────────────────────────────────────────────────────────
            // Inputs and outputs play the same track from two players: each output player starts
            // OutputTickLagSamples samples behind its input player.
            MeterEnvelopePlayer inputPlayer = null;
            MeterEnvelopePlayer outputPlayer = null;
            if (useEnvelopes)
            {
                MeterEnvelopeLibrary.Track track;
                long start;
                // A named track is used only when per-device randomising is off and the name
                // resolves; an unknown name falls through to a random pick.
                if (!settings.RandomiseTrackPerDevice &&
                    library.TryGetTrack(settings.SelectedTrackName, out var boundTrack))
                {
                    track = boundTrack;
                    start = 0;
                }
                else
                {
                    track = library.PickRandom(randy);
                    // The start is a random sample index converted to milliseconds: 500 samples at
                    // 20 ms and index 137 give 2740 ms.
                    start = (long)randy.Next(0, track.Samples.Length) * track.SampleIntervalMs;
                }

                // The lag uses the same interval: 4 samples at 20 ms give 80 ms, so the output
                // player starts at 2660 ms in the example above, or at -80 ms for a bound track
                // starting at 0.
                var offsetMs = (long)config.OutputTickLagSamples * track.SampleIntervalMs;
                inputPlayer = new MeterEnvelopePlayer(track, start);
                outputPlayer = new MeterEnvelopePlayer(track, start - offsetMs);
            }

            // Level meters idle at their minimum; both gain-reduction types below idle at their
            // maximum, the value the gated and idle sources give when there is no activity.
            Append<MeterLevel>(
                updateActions,
                idleActions,
                deviceDebugInfoProvider,
                device,
                randy,
                (meter, r) =>
                {
                    if (!useEnvelopes) return new RandomMeterValueSource(r);
                    // Level meters under an output DSP read the lagged output player and all other
                    // level meters read the input player, so every meter on one side shares a
                    // single player object.
                    var useOutput = outputMeters.Contains(meter);
                    var player = useOutput ? outputPlayer : inputPlayer;
                    return new EnvelopeMeterValueSource(player, settings, config.VisibleMinDb, config.VisibleMaxDb, config.Gamma);
                },
                (min, max) => (short)min);

            Append<AmpProtectionGainReduction>(
                updateActions,
                idleActions,
                deviceDebugInfoProvider,
                device,
                randy,
                (meter, r) =>
                {
                    if (!useEnvelopes) return new RandomMeterValueSource(r);
                    // Each amp-protection meter gets its own player rather than a shared one,
                    // gated by the configured threshold that Clamp keeps within the gated source's
                    // 0..1 range.
                    var player = new MeterEnvelopePlayer(library, r);
                    return new GatedEnvelopeMeterValueSource(player, config.GainReductionGateThreshold);
                },
                (min, max) => (short)max);

            Append<DriverProtect>(
                updateActions,
                idleActions,
                deviceDebugInfoProvider,
                device,
                randy,
                (meter, r) =>
                {
                    // DriverProtectMode is only consulted when envelopes are in use; without them
                    // driver-protect meters are plain random.
                    if (!useEnvelopes) return new RandomMeterValueSource(r);
                    return BuildDriverProtectSource(config.DriverProtectMode, library, r);
                },
                (min, max) => (short)max);

            // A thermal flag is set on 2 of 20 draws (10%) and an excursion flag on 4 of 20 (20%);
            // each draw is then held for 30 ticks.
            AppendFlag<LimitThermalGainReduction>(updateActions, idleActions, device, randy, activeOutOf: 2);
            AppendFlag<LimitExcursionGainReduction>(updateActions, idleActions, device, randy, activeOutOf: 4);

            return new MeterNoiseActions(updateActions, idleActions);
        }

        /// <summary>
        /// Append a 0/1-flicker generator for a collection of boolean meters (limit thermal, limit
        /// excursion). The "activeOutOf of outOfTotal" parameters control how often the flag is set, and
        /// each value is held for holdTicks ticks; the Idle list pushes a zero when the user stops.
        /// </summary>
        static void AppendFlag<TMeterType>(List<Action> updateActions,
                                           List<Action> idleActions,
                                           IDeviceModelLayout device,
                                           Random randy,
                                           int activeOutOf,
                                           int outOfTotal = 20,
                                           int holdTicks = 30)
            where TMeterType : EntityBase
        {
            // Flags skip the debug-info join, so every entity of the type is driven; its binding
            // is cast once, while the closures are built.
            foreach (var meterSource in device.AllEntities.OfType<TMeterType>())
            {
                var meter = (IInboundScalarBinding)meterSource.InboundBinding;

                var sharedArgs = new GarsanixScalarMessageEventArgs
                {
                    ObjectNumber = meterSource.ObjectNumber,
                    MethodNumber = meterSource.MethodNumber,
                    LayerNumber  = meterSource.LayerNumber
                };

                // Each meter captures its own counter. Starting at 0, the first update decrements
                // to -1 and draws at once; after that a new 0/1 value is drawn every holdTicks
                // calls, about one second per value at the scheduler's 33 ms tick.
                var ticksLeft = 0;
                updateActions.Add(() =>
                {
                    if (--ticksLeft <= 0)
                    {
                        sharedArgs.Payload = (short)(randy.Next(0, outOfTotal) < activeOutOf ? 1 : 0);
                        ticksLeft = holdTicks;
                    }
                    meter.Parse(sharedArgs);
                });

                idleActions.Add(() =>
                {
                    sharedArgs.Payload = 0;
                    meter.Parse(sharedArgs);
                });
            }
        }

        static IMeterValueSource BuildDriverProtectSource(
            DriverProtectMode mode,
            MeterEnvelopeLibrary library,
            Random r)
        {
            // MostlyIdle draws 0..19 each tick and is active below 4, so about 20% of ticks get a
            // random value and the rest the meter maximum.
            switch (mode)
            {
                case DriverProtectMode.MostlyIdle:
                    // Active on 4 of every 20 ticks; idle otherwise.
                    return new MostlyIdleMeterValueSource(r, activeOutOf: 4, outOfTotal: 20);
                case DriverProtectMode.GatedEnvelope:
                    // Without tracks there is no player to gate, so this takes the MostlyIdle
                    // source with its default 4-of-20 weighting.
                    return library.HasTracks
                        ? (IMeterValueSource)new GatedEnvelopeMeterValueSource(
                            new MeterEnvelopePlayer(library, r),
                            library.Config.GainReductionGateThreshold)
                        // No envelopes available: fall back to MostlyIdle.
                        : (IMeterValueSource)new MostlyIdleMeterValueSource(r);
                case DriverProtectMode.Off:
                    // Off writes the maximum on every update, the same value as this meter type's
                    // idle payload.
                    return new IdleMeterValueSource();
                case DriverProtectMode.UniformRandom:
                default:
                    return new RandomMeterValueSource(r);
            }
        }

        static HashSet<EntityBase> CollectOutputMeters(IDeviceModelLayout device)
        {
            var outputMeters = new HashSet<EntityBase>();
            foreach (var dsp in device.OutputDsps)
            {
                foreach (var meter in dsp.Values.OfType<MeterLevel>())
                {
                    outputMeters.Add(meter);
                }
            }
            return outputMeters;
        }

        void Append<TMeterType>(
            List<Action> updateActions,
            List<Action> idleActions,
            DeviceDebugInfoProvider debugInfoProvider,
            IDeviceModelLayout device,
            Random randy,
            Func<TMeterType, Random, IMeterValueSource> sourceFactory,
            Func<int, int, short> idlePayloadProvider)
            where TMeterType : EntityBase
        {
            var meters = device.AllEntities.OfType<TMeterType>().ToList();
            var deviceDebugInfo = debugInfoProvider.Fetch(device.InterfaceInfo.ModelNumber, device.InterfaceInfo.InterfaceNumber);
            // Debug info is matched to meters on the (object, method, layer) triple; a meter with
            // no matching debug item is dropped by the inner join and gets no actions.
            var metersWithDebugInfo = (from meter in meters
                                      join dbugInfo in deviceDebugInfo.Items
                                          on new { meter.ObjectNumber, meter.MethodNumber, meter.LayerNumber }
                                              equals new { dbugInfo.ObjectNumber, dbugInfo.MethodNumber, dbugInfo.LayerNumber }
                                      select new
                                      {
                                          meter,
                                          dbugInfo.MinValue,
                                          dbugInfo.MaxValue
                                      }).ToList();

            foreach (var set in metersWithDebugInfo)
            {
                var meterSource = set.meter;
                var minSource = set.MinValue;
                var maxSource = set.MaxValue;

                // Equal bounds abort the whole Create call, not just this meter; the exception's
                // Data carries the meter's address, type name and minimum.
                if (minSource == maxSource)
                {
                    var invalidOp = new InvalidOperationException("Min and max values cannot be equal. R&D Sanity Check - Check NGIN DB or Model builder");
                    invalidOp.Data.Add("ObjectNumber", meterSource.ObjectNumber);
                    invalidOp.Data.Add("MethodNumber", meterSource.MethodNumber);
                    invalidOp.Data.Add("LayerNumber", meterSource.LayerNumber);
                    invalidOp.Data.Add("type", meterSource.GetType().Name);
                    invalidOp.Data.Add("minSource", minSource);
                    throw invalidOp;
                }
                else if (minSource > maxSource)
                {
                    (minSource, maxSource) = (maxSource, minSource);
                }

                // By here min < max, since reversed bounds are swapped: a debug item with min 0
                // and max -12000 becomes -12000..0, the order Random.Next(min, max) and the
                // clamping sources expect.
                var valueSource = sourceFactory(meterSource, randy);
                // The idle payload is computed once from the ordered bounds and stays fixed for
                // this action pair.
                var idlePayload = idlePayloadProvider(minSource, maxSource);

                var sharedArgs = new GarsanixScalarMessageEventArgs
                {
                    ObjectNumber = meterSource.ObjectNumber,
                    MethodNumber = meterSource.MethodNumber,
                    LayerNumber  = meterSource.LayerNumber
                };

                updateActions.Add(() =>
                {
                    sharedArgs.Payload = valueSource.Next(minSource, maxSource);
                    // InboundBinding is read and cast on each call rather than once, so a type
                    // mismatch only surfaces when the closure runs, where the provider's tick
                    // traces it and moves on.
                    var meter = (InboundBindingDecibels)meterSource.InboundBinding;
                    meter.Parse(sharedArgs);
                });

                idleActions.Add(() =>
                {
                    sharedArgs.Payload = idlePayload;
                    var meter = (InboundBindingDecibels)meterSource.InboundBinding;
                    meter.Parse(sharedArgs);
                });
            }
        }
    }
}
