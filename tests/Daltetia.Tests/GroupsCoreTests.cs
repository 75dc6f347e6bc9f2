/*
 * Tests the groups core, where the desired GroupsDocument is brought to each device.
 * GroupsDocument holds each group's members, values and presentation, and GroupsStore wraps it
 * with a revision and a Changed event. Reconciler compares the document with a DeviceObservedState
 * and turns the differences into DeviceIntents. DeviceExecutor applies those intents through an
 * IDeviceGateway, membership first, then overlays, then flushes, and keeps what it could not apply
 * as pending. GroupsCoordinator runs observe, reconcile and apply for one device on each tick.
 * FakeGateway records every call as a string so that order and content can be asserted, and
 * MembershipBlob's byte layout is checked on its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Groups.Core;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J17 groups: the desired document is reconciled against each device and applied through its gateway.</summary>
    public class GroupsCoreTests
    {
        /// <summary>
        /// Four group ids shared by the tests.
        /// </summary>
        static readonly GroupId G1 = new GroupId(1), G2 = new GroupId(2), G3 = new GroupId(3), G4 = new GroupId(4);

        /// <summary>
        /// Every channel is on device "dev", the key each FakeGateway here is built with.
        /// </summary>
        static ChannelRef Ch(int channel) => new ChannelRef("dev", channel);

        /// <summary>A device that keeps what is written to it and reports it back when observed; every call is logged.</summary>
        sealed class FakeGateway : IDeviceGateway
        {
            public FakeGateway(string key) => DeviceKey = key;
            public string DeviceKey { get; }
            /// <summary>
            /// Reported in the observed state; the executor refuses any intent on a channel at or
            /// above this count.
            /// </summary>
            public int LayeredChannelCount { get; set; } = 8;
            /// <summary>
            /// Returned by IsReadyAsync; ObserveAsync ignores it.
            /// </summary>
            public bool Ready = true;
            /// <summary>
            /// ObserveError is thrown synchronously from ObserveAsync. WriteError is thrown by
            /// every write after the call has been logged.
            /// </summary>
            public Exception ObserveError, WriteError;
            /// <summary>
            /// The last membership masks written, per group; ObserveAsync reports them back.
            /// </summary>
            public ImmutableDictionary<GroupId, byte> Bits = ImmutableDictionary<GroupId, byte>.Empty;
            public ImmutableDictionary<LayerKey, GroupValues> Layers = ImmutableDictionary<LayerKey, GroupValues>.Empty;
            public readonly List<string> Calls = new List<string>();

            public Task<bool> IsReadyAsync(CancellationToken ct) => Task.FromResult(Ready);

            public Task<DeviceObservedState> ObserveAsync(CancellationToken ct, ObserveScope scope = default)
            {
                if (ObserveError != null) throw ObserveError;
                // The second argument marks the observed state as ready whatever Ready holds.
                // Every written layer key is listed as observed.
                return Task.FromResult(new DeviceObservedState(DeviceKey, true, LayeredChannelCount, Bits, Layers, Layers.Keys.ToImmutableHashSet()));
            }

            /// <summary>
            /// The call is logged before the error check, so each failed attempt still appears in
            /// Calls, as the retry test counts.
            /// </summary>
            Task Do(string call, Action apply)
            {
                Calls.Add(call);
                if (WriteError != null) throw WriteError;
                apply();
                return Task.CompletedTask;
            }

            /// <summary>
            /// Masks are printed by group id in decimal; members on channels 0 and 2 give 0b101,
            /// shown as "G1=5".
            /// </summary>
            public Task WriteMembershipAsync(ImmutableDictionary<GroupId, byte> bits, CancellationToken ct) =>
                Do("membership " + string.Join(",", bits.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value)), () => Bits = bits);

            /// <summary>
            /// Invariant culture keeps the delay printed as 1.5 whatever the machine's locale.
            /// </summary>
            public Task WriteOverlayAsync(int channel, GroupId layer, OverlayParam param, double value, CancellationToken ct) =>
                Do($"write ch{channel}/{layer} {param}={value.ToString(CultureInfo.InvariantCulture)}", () =>
                {
                    var key = new LayerKey(channel, layer);
                    // A write merges one parameter into the layer's existing values, or into the
                    // defaults when the layer is new.
                    Layers = Layers.SetItem(key, (Layers.TryGetValue(key, out var v) ? v : GroupValues.Default).With(param, value));
                });

            public Task FlushLayerAsync(int channel, GroupId layer, CancellationToken ct) =>
                Do($"flush ch{channel}/{layer}", () => Layers = Layers.SetItem(new LayerKey(channel, layer), GroupValues.Default));
        }

        /// <summary>
        /// Intent ToString gives texts such as "bit ch0/G1=1" or "flush ch3/G3".
        /// </summary>
        static string[] Texts(IEnumerable<DeviceIntent> intents) => intents.Select(i => i.ToString()).ToArray();

        [Fact]
        public async Task Tick_writes_membership_then_values_holds_back_selected_groups_flushes_a_removed_member_and_then_rests()
        {
            var store = new GroupsStore();
            // G1 holds channels 0 and 2 with gain -6 and mute on; G2 holds channel 1 with a 1.5
            // delay.
            store.Update(d => d
                .AddMember(G1, Ch(0)).AddMember(G1, Ch(2)).SetValues(G1, GroupValues.Default.WithGain(-6).WithMute(true))
                .AddMember(G2, Ch(1)).SetValues(G2, GroupValues.Default.WithDelay(1.5)));
            var gw = new FakeGateway("dev");
            using var coordinator = new GroupsCoordinator(store);
            coordinator.AddDevice(gw);

            // The predicate holds G2 back on this tick, so only G1's membership and overlays are
            // written.
            var first = await coordinator.TickDeviceAsync("dev", CancellationToken.None, default, g => g == G2);
            Assert.Equal(ExecutionOutcome.Applied, first.Execution.Outcome);
            // Membership comes first; only non-default values are written, and mute is written as
            // 1.
            Assert.Equal(new[]
            {
                "membership G1=5",
                "write ch0/G1 Gain=-6", "write ch0/G1 Mute=1",
                "write ch2/G1 Gain=-6", "write ch2/G1 Mute=1",
            }, gw.Calls);

            gw.Calls.Clear();
            await coordinator.TickDeviceAsync("dev");
            // The whole blob is rewritten with both groups, but G1's overlays are not, since the
            // device now reports matching layers.
            Assert.Equal(new[] { "membership G1=5,G2=2", "write ch1/G2 Delay=1.5" }, gw.Calls);

            gw.Calls.Clear();
            // Once the device matches, a tick yields no intents and no calls.
            var steady = await coordinator.TickDeviceAsync("dev");
            Assert.Empty(steady.Intents);
            Assert.Equal(ExecutionOutcome.Nothing, steady.Execution.Outcome);
            Assert.Empty(gw.Calls);

            store.Update(d => d.RemoveMember(G1, Ch(2)));
            await coordinator.TickDeviceAsync("dev");
            // Dropping channel 2 leaves G1's mask at 1 and flushes the orphaned ch2/G1 layer.
            Assert.Equal(new[] { "membership G1=1,G2=2", "flush ch2/G1" }, gw.Calls);

            gw.Calls.Clear();
            Assert.Empty((await coordinator.TickDeviceAsync("dev")).Intents);
            Assert.Empty(gw.Calls);
        }

        [Fact]
        public void Reconcile_sets_membership_bits_only_when_ready_and_writes_only_differing_values_to_observed_layers()
        {
            // G1 wants channels 0 and 1 at gain -3 with mute on.
            var desired = GroupsDocument.WithAllGroups()
                .AddMember(G1, Ch(0)).AddMember(G1, Ch(1))
                .SetValues(G1, GroupValues.Default.WithGain(-3).WithMute(true));
            // ch0/G1 already has gain -3. ch3/G3 holds a stray gain of 2. ch4/G4 is observed but
            // at defaults.
            var layers = ImmutableDictionary<LayerKey, GroupValues>.Empty
                .Add(new LayerKey(0, G1), GroupValues.Default.WithGain(-3))
                .Add(new LayerKey(3, G3), GroupValues.Default.WithGain(2))
                .Add(new LayerKey(4, G4), GroupValues.Default);
            // The device reports not ready, with G3's mask holding only channel 3, on 8 channels.
            var notReady = new DeviceObservedState("dev", false, 8,
                ImmutableDictionary<GroupId, byte>.Empty.Add(G3, 0b1000), layers, layers.Keys.ToImmutableHashSet());

            // ch0 needs only Mute. ch1/G1 is not observed, so all its non-default values are
            // written. ch3/G3 is flushed because it has no member there, while ch4/G4 is left
            // alone because it is already default.
            var overlays = new[]
            {
                "write ch0/G1 Mute=1",
                "write ch1/G1 Gain=-3", "write ch1/G1 Mute=1",
                "flush ch3/G3",
            };
            // While not ready, no membership bit intents are produced at all.
            Assert.Equal(overlays, Texts(Reconciler.Reconcile(desired, notReady)));

            var ready = notReady with { IsReady = true };
            // When ready, bit intents come before the same overlays, setting the two G1 members
            // and clearing channel 3 from G3.
            Assert.Equal(new[] { "bit ch0/G1=1", "bit ch1/G1=1", "bit ch3/G3=0" }.Concat(overlays),
                Texts(Reconciler.Reconcile(desired, ready)));
        }

        [Fact]
        public async Task Apply_rejects_a_batch_with_a_channel_the_device_lacks_and_keeps_a_batch_pending_while_not_ready()
        {
            // Only four layered channels, so channel 4 is out of range.
            var gw = new FakeGateway("dev") { LayeredChannelCount = 4 };
            var executor = new DeviceExecutor(gw);
            var baseline = DeviceObservedState.Offline("dev", 4);
            var batch = new DeviceIntent[]
            {
                new DeviceIntent.WriteOverlay(0, G1, OverlayParam.Gain, 1),
                new DeviceIntent.WriteOverlay(4, G1, OverlayParam.Gain, 1),
            };

            // One bad channel refuses the whole batch before any gateway call.
            await Assert.ThrowsAsync<InvalidOperationException>(() => executor.ApplyAsync(baseline, batch));
            Assert.Empty(gw.Calls);

            gw.Ready = false;
            var good = new[] { batch[0] };
            // A device that is not ready gets no calls; the batch is kept as Pending with no
            // error.
            var result = await executor.ApplyAsync(baseline, good);
            Assert.Equal(ExecutionOutcome.Pending, result.Outcome);
            Assert.Null(result.Error);
            Assert.Equal(good, executor.Pending);
            Assert.Empty(gw.Calls);
        }

        [Fact]
        public async Task Apply_writes_one_membership_blob_built_on_the_baseline_first_then_overlays_then_flushes()
        {
            var gw = new FakeGateway("dev");
            var executor = new DeviceExecutor(gw);
            // The baseline masks are G1 = channels 0 and 2, and G2 = channel 0.
            var baseline = DeviceObservedState.Offline("dev") with
            {
                MembershipBits = ImmutableDictionary<GroupId, byte>.Empty.Add(G1, 0b101).Add(G2, 0b001),
            };

            // The intents are listed flushes first; the executor reorders them.
            var result = await executor.ApplyAsync(baseline, new DeviceIntent[]
            {
                new DeviceIntent.FlushLayer(1, G3),
                new DeviceIntent.WriteOverlay(0, G1, OverlayParam.Gain, 2),
                new DeviceIntent.SetMembershipBit(2, G1, false),
                new DeviceIntent.SetMembershipBit(0, G2, false),
                new DeviceIntent.SetMembershipBit(1, G4, true),
            });

            Assert.Equal(ExecutionOutcome.Applied, result.Outcome);
            // Clearing channel 2 leaves G1=1. G2 drops to 0 and is left out of the text. G4 gains
            // channel 1 (0b10 = 2). Then the overlay, then the flush.
            Assert.Equal(new[] { "membership G1=1,G4=2", "write ch0/G1 Gain=2", "flush ch1/G3" }, gw.Calls);
            Assert.Empty(executor.Pending);
        }

        [Fact]
        public async Task Apply_on_an_offline_device_stays_pending_silently_and_an_io_failure_is_retried_then_failed()
        {
            // Every write fails as if the device went offline.
            var gw = new FakeGateway("dev") { WriteError = new DeviceOfflineException("dev") };
            var executor = new DeviceExecutor(gw);
            var failures = new List<SyncFailedEventArgs>();
            executor.SyncFailed += (s, e) => failures.Add(e);
            var bit = new DeviceIntent.SetMembershipBit(0, G1, true);
            var write = new DeviceIntent.WriteOverlay(0, G1, OverlayParam.Gain, 1);
            var batch = new DeviceIntent[] { write, bit };

            // Membership is tried first, so exactly one call is made before the offline error
            // stops the batch.
            var offline = await executor.ApplyAsync(DeviceObservedState.Offline("dev"), batch);
            // Offline keeps the batch pending in its given order, records the error and raises no
            // SyncFailed.
            Assert.Equal(ExecutionOutcome.Pending, offline.Outcome);
            Assert.IsType<DeviceOfflineException>(offline.Error);
            Assert.Empty(offline.Applied);
            Assert.Equal(new DeviceIntent[] { write, bit }, offline.Remaining);
            Assert.Single(gw.Calls);
            Assert.Empty(failures);

            gw.Calls.Clear();
            // An IO error is treated differently from offline.
            gw.WriteError = new DeviceIoException("wire");
            var failed = await executor.ApplyAsync(DeviceObservedState.Offline("dev"), batch);
            Assert.Equal(ExecutionOutcome.Failed, failed.Outcome);
            Assert.Same(gw.WriteError, failed.Error);
            // Three attempts at the membership write, and then the batch fails.
            Assert.Equal(new[] { "membership G1=1", "membership G1=1", "membership G1=1" }, gw.Calls);
            // SyncFailed fires once, naming the bit intent that failed. The whole batch stays
            // pending.
            Assert.Equal(bit, Assert.Single(failures).Intent);
            Assert.Equal(new DeviceIntent[] { write, bit }, executor.Pending);
        }

        [Fact]
        public async Task Tick_of_a_device_that_cannot_be_observed_sets_no_membership_and_waits_while_not_ready()
        {
            var store = new GroupsStore();
            store.Update(d => d.AddMember(G1, Ch(0)).SetValues(G1, GroupValues.Default.WithGain(-6)));
            // Observing this device throws; the second gateway under the same key is never ready.
            var broken = new FakeGateway("dev") { ObserveError = new DeviceIoException("wire") };
            var asleep = new FakeGateway("dev") { Ready = false };
            using var coordinator = new GroupsCoordinator(store);

            coordinator.AddDevice(broken);
            var tick = await coordinator.TickDeviceAsync("dev");
            // A failed observation is turned into a not-ready state, which the coordinator keeps
            // as the last one observed.
            Assert.False(tick.Observed.IsReady);
            Assert.Same(tick.Observed, coordinator.LastObserved("dev"));
            // Not ready means no bit intents, but the overlay is still written, because this
            // gateway's Ready is true.
            Assert.Equal(new[] { "write ch0/G1 Gain=-6" }, Texts(tick.Intents));
            Assert.Equal(new[] { "write ch0/G1 Gain=-6" }, broken.Calls);

            // The same key can be removed and added again with another gateway.
            coordinator.RemoveDevice(broken);
            coordinator.AddDevice(asleep);
            tick = await coordinator.TickDeviceAsync("dev");
            // Not ready: nothing is written, and the tick's intents become the device's pending
            // work.
            Assert.Equal(ExecutionOutcome.Pending, tick.Execution.Outcome);
            Assert.Equal(tick.Intents, coordinator.Pending("dev"));
            Assert.Empty(asleep.Calls);
        }

        [Fact]
        public void Emptying_a_group_pauses_it_and_resets_its_values_a_name_over_25_characters_is_refused_and_a_no_op_keeps_the_revision()
        {
            var doc = GroupsDocument.WithAllGroups()
                .AddMember(G1, Ch(0)).AddMember(G1, Ch(1))
                .SetValues(G1, GroupValues.Default.WithGain(-3));
            Assert.True(doc[G1].Presentation.IsVisible);

            // With one member left, G1 stays visible and keeps gain -3. Its mask for "dev" is
            // channel 1 only (0b10).
            var one = doc.RemoveMember(G1, Ch(0));
            Assert.True(one[G1].Presentation.IsVisible);
            Assert.Equal(-3, one[G1].Values.Gain);
            Assert.Equal(0b10, one.MaskFor(G1, "dev"));

            // Removing the last member pauses the group: it is hidden, its values are reset, and
            // no device keys remain.
            var paused = one.RemoveMember(G1, Ch(1));
            Assert.False(paused[G1].Presentation.IsVisible);
            Assert.True(paused[G1].Values.IsDefaultValues);
            Assert.Empty(paused.DeviceKeys);
            // resetValuesWhenEmptied: false keeps the values when the group empties.
            Assert.Equal(-3, one.RemoveMember(G1, Ch(1), resetValuesWhenEmptied: false)[G1].Values.Gain);

            // Names up to 25 characters are accepted; 26 throws.
            var named = doc.SetPresentation(G1, doc[G1].Presentation with { Name = new string('x', 25) });
            Assert.Equal(25, named[G1].Presentation.Name.Length);
            Assert.Throws<GroupsDocumentException>(() => doc.SetPresentation(G1, doc[G1].Presentation with { Name = new string('x', 26) }));

            var store = new GroupsStore(paused);
            var changes = 0;
            store.Changed += (s, d) => changes++;
            // Removing a member that is already gone returns the same document, leaves the
            // revision unchanged and raises no Changed event.
            Assert.Same(paused, store.Update(d => d.RemoveMember(G1, Ch(0))));
            Assert.Equal(paused.Revision, store.Document.Revision);
            Assert.Equal(0, changes);
        }

        [Fact]
        public void Membership_blob_round_trips_the_masks_keeps_other_bytes_and_refuses_a_wrong_length()
        {
            // The other bytes, 0 and 18, and G3's byte are pre-filled, to see which ones Encode
            // overwrites.
            var existing = new byte[MembershipBlob.Length];
            existing[0] = 0xAA;
            existing[18] = 0x55;
            existing[MembershipBlob.ByteIndexOf(G3)] = 0xFF;
            var bits = ImmutableDictionary<GroupId, byte>.Empty.Add(G1, 0x05).Add(new GroupId(12), 0x80);

            var blob = MembershipBlob.Encode(bits, existing);

            // G1's mask lands at byte 17 and G12's at 39. G3's byte 21 is zeroed because G3 is
            // absent from bits. This fits one group byte at every second index from 17.
            Assert.Equal(0x05, blob[17]);
            Assert.Equal(0x80, blob[39]);
            Assert.Equal(0, blob[21]);
            // Bytes that belong to no group, such as 0 and 18, are carried over from the existing
            // blob.
            Assert.Equal(0xAA, blob[0]);
            Assert.Equal(0x55, blob[18]);
            // Encode writes a new array; the existing one keeps its 0xFF.
            Assert.Equal(0xFF, existing[21]);
            // Decode gives back exactly the masks that were encoded.
            Assert.Equal(bits.OrderBy(kv => kv.Key), MembershipBlob.Decode(blob).OrderBy(kv => kv.Key));

            // Lengths 63 and 65, on either side of the blob's, are both refused.
            Assert.Throws<ArgumentException>(() => MembershipBlob.Decode(new byte[63]));
            Assert.Throws<ArgumentException>(() => MembershipBlob.Encode(bits, new byte[65]));
        }
    }
}
