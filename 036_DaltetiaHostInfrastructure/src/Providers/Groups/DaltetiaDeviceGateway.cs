/*
 * Exposes one overlay-capable input device to the groups layer: it reads per-layer channel
 * membership from a 64-byte blob, observes per-channel layer slots, and writes membership bits,
 * overlay values and layer flushes. A slot, keyed by channel and layer, is attached lazily by
 * EnsureAttached (fetch layout, add it to the device, partition it, then publish), and the finally
 * block of each non-cached ObserveAsync detaches slots that are neither named in the membership
 * bits nor observed with non-default values. Observations run one at a time under a semaphore,
 * while attach and detach share a separate lock. Device failures surface as DeviceOfflineException
 * or DeviceIoException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers.Groups
{
    internal sealed class DaltetiaDeviceGateway : IDeviceGateway, IDeviceInspector, IDisposable
    {
        /// <summary>
        /// Attached slots keyed by (channel, layer); lookups are lock-free through TryGetValue,
        /// while adding and removing happen under _slotLock.
        /// </summary>
        private readonly ConcurrentDictionary<LayerKey, Slot> _slots = new ConcurrentDictionary<LayerKey, Slot>();
        private readonly IDevice _device;
        /// <summary>
        /// Required capability; the constructor throws ArgumentException when the device lacks it,
        /// whereas probing (_probeable) is optional.
        /// </summary>
        private readonly IDeviceOverlayable _overlayable;
        private readonly ILayerModelFactory _layers;
        private readonly ILayerSyncInfoFactory _syncInfos;
        /// <summary>
        /// Called once per attach, so each slot's partition comes from a fresh
        /// GroupPartitionProvider.
        /// </summary>
        private readonly Func<GroupPartitionProvider> _partitioner;
        private readonly OverlayDefaults _defaults;
        private readonly GroupsGatewayOptions _options;
        /// <summary>
        /// Optional; polled before each slot of a Window observation, and returning true ends that
        /// observation early.
        /// </summary>
        private readonly Func<bool> _auditYieldRequested;
        private readonly IDeviceLayerProbeable _probeable;
        /// <summary>
        /// Only parameters that count as an active overlay; used both to build probe targets and to
        /// decide whether a probed slot is Active.
        /// </summary>
        private static readonly OverlayParam[] ProbeParams =
            OverlayParams.All.Where(p => OverlayParams.CountsAsActiveOverlay(p)).ToArray();
        /// <summary>
        /// Latch set when a non-audit probe gets no reply; it turns off probing for every slot
        /// until ResetSlots clears it.
        /// </summary>
        private volatile bool _probeUnsupported;
        /// <summary>
        /// Admits one ObserveAsync at a time; the write and read methods do not take it.
        /// </summary>
        private readonly SemaphoreSlim _observeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serialises slot attach and detach so the double-checked lookup in EnsureAttached cannot
        /// add the same layout to the device twice.
        /// </summary>
        private readonly object _slotLock = new object();
        private bool _disposed;

        public DaltetiaDeviceGateway(IDevice device, ILayerModelFactory layers, ILayerSyncInfoFactory syncInfos,
            Func<GroupPartitionProvider> partitioner, OverlayDefaults defaults, GroupsGatewayOptions options = null,
            Func<bool> auditYieldRequested = null)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _overlayable = device as IDeviceOverlayable
                ?? throw new ArgumentException("Device does not support overlays.", nameof(device));
            _probeable = device as IDeviceLayerProbeable;
            _layers = layers;
            _syncInfos = syncInfos;
            _partitioner = partitioner;
            _defaults = defaults;
            _options = options ?? new GroupsGatewayOptions();
            _auditYieldRequested = auditYieldRequested;
            // Computed once here, so later changes to DeviceInfo do not change the key.
            DeviceKey = DaltetiaDeviceKey.Of(device);
        }

        public IDevice Device => _device;
        public string DeviceKey { get; }
        /// <summary>
        /// Highest channel number plus one, capped at 8: channels 0, 1 and 3 give 4, channels 0 to
        /// 11 give 8, and no channels give 0. Gaps still count, which is why ObserveAsync also
        /// checks the present set.
        /// </summary>
        public int LayeredChannelCount => System.Math.Min(Channels.Select(c => c.DeviceChannelNo + 1).DefaultIfEmpty(0).Max(), 8);
        /// <summary>
        /// A snapshot list, so callers can enumerate it while slots are attached or detached.
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<LayerKey> AttachedSlots => _slots.Keys.ToList();
        /// <summary>
        /// Null when the key has no attached slot.
        /// </summary>
        internal LayerGroupPartition PartitionFor(LayerKey key) => _slots.TryGetValue(key, out var s) ? s.Partition : null;

        /// <summary>
        /// Rebuilt from the device layout on every access and sorted by channel number; an empty
        /// list when Layout or InputChannels is null.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<IInputChannel> Channels =>
            _device.Layout?.InputChannels?.OfType<IInputDspModel>().OfType<IInputChannel>()
                .OrderBy(c => c.DeviceChannelNo).ToList() ?? new System.Collections.Generic.List<IInputChannel>();

        /// <summary>
        /// Null when no layout channel has that number.
        /// </summary>
        private IInputChannel ChannelAt(int deviceChannelNo) =>
            Channels.FirstOrDefault(c => c.DeviceChannelNo == deviceChannelNo);

        // ---- presence ----

        public Task<bool> IsReadyAsync(CancellationToken ct) => Task.FromResult(!_disposed && _device.IsReady);

        // ---- observation (presence-gated, layer-cached, budget-truncated) ----

        public async Task<DeviceObservedState> ObserveAsync(CancellationToken ct, ObserveScope scope = default)
        {
            // Fails fast with DeviceOfflineException before waiting on the lock; readiness is
            // checked again before each slot.
            RequireReady();

            // The wait sits outside the try, so a cancelled wait throws without reaching the
            // Release in the outer finally.
            await _observeLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // bits maps each GroupId to a byte whose bit n marks channel n as named in that
                // layer; blobKnown is passed through to the result.
                bool blobKnown = MembershipBlobReader.TryRead(_device, out var bits);
                int channels = LayeredChannelCount;
                // Channel numbers that really exist, used to skip gaps below LayeredChannelCount.
                var present = new System.Collections.Generic.HashSet<int>(Channels.Select(c => c.DeviceChannelNo));

                // Cached sends nothing to the device and reports only slots already read.
                if (scope.Mode == ObserveScope.Kind.Cached)
                    return ObserveCached(blobKnown, bits, channels);

                // Named set: membership bits ∪ attached slots.
                var wanted = new System.Collections.Generic.SortedSet<LayerKey>(_slots.Keys);
                // Adds every named key: a layer mask of 0b0101 with 4 channels adds channels 0 and
                // 2; bits at or above the channel count are ignored.
                foreach (var kv in bits)
                    for (int ch = 0; ch < channels; ch++)
                        if ((kv.Value & (1 << ch)) != 0) wanted.Add(new LayerKey(ch, kv.Key));

                // Probes are for UNNAMED slots only: a named layer always takes the read path.
                var namedOrAttached = new System.Collections.Generic.HashSet<LayerKey>(wanted);
                var windowProbes = new System.Collections.Generic.HashSet<LayerKey>();
                // Size of the flat slot index space that a Window walks through; it is 0 when
                // there are no channels, and then no window keys are added.
                int total = channels * GroupId.All.Length;
                // A Full scope or the SweepAllSlots option adds every channel/layer pair, and the
                // extra pairs become probe candidates.
                if (scope.Mode == ObserveScope.Kind.Full || _options.SweepAllSlots)
                {
                    foreach (var layer in GroupId.All)
                        for (int ch = 0; ch < channels; ch++)
                            wanted.Add(new LayerKey(ch, layer));
                }
                else if (scope.Mode == ObserveScope.Kind.Window && total > 0)
                {
                    // WindowCount larger than total revisits indices, and the set drops the
                    // duplicates.
                    for (int i = 0; i < scope.WindowCount; i++)
                    {
                        // The double modulo wraps negative starts too: with 4 channels and 3
                        // layers (total 12), a WindowStart of -1 gives ((-1 % 12) + 12) % 12 = 11,
                        // which is channel 3 of the third layer.
                        int idx = ((scope.WindowStart + i) % total + total) % total;
                        // Indices run channel-first within a layer, so consecutive windows finish
                        // one layer's channels before moving to the next layer.
                        var k = new LayerKey(idx % channels, GroupId.All[idx / channels]);
                        wanted.Add(k);
                        windowProbes.Add(k);
                    }
                }

                var values = ImmutableDictionary.CreateBuilder<LayerKey, GroupValues>();
                var observed = ImmutableHashSet.CreateBuilder<LayerKey>();
                // A Window scope is an audit: it uses the audit read timeout, is bound by the time
                // budget and the yield callback, and never latches probing off.
                bool isAudit = scope.Mode == ObserveScope.Kind.Window;
                var readTimeout = isAudit ? _options.AuditLayerReadTimeout : _options.LayerReadTimeout;
                // Started before the loop, so the budget covers every probe and read together.
                var auditClock = Stopwatch.StartNew();
                // Priority 0 is named or attached but never read, 1 is named or attached and
                // already read, and 2 is sweep-only. OrderBy is stable, so SortedSet order holds
                // within each group, and a budget cut drops unread named slots last.
                var ordered = wanted.OrderBy(k => !namedOrAttached.Contains(k) ? 2 : _slots.TryGetValue(k, out var s) && s.EverRead ? 1 : 0)
                    .ToList();
                try
                {
                    foreach (var key in ordered)
                    {
                        // Keys beyond the channel count or on a missing channel are skipped before
                        // any attach.
                        if (key.Channel >= channels || !present.Contains(key.Channel)) continue;
                        // Breaks out of the whole loop, so every remaining key stays out of
                        // Observed.
                        if (isAudit && ((_auditYieldRequested?.Invoke() ?? false) || auditClock.Elapsed >= _options.AuditObservationBudget))
                            break;
                        // A device that goes offline mid-sweep throws here instead of attaching
                        // further slots.
                        RequireReady();
                        // Probe-only keys are attached too; the finally block detaches them unless
                        // they qualify to stay.
                        var slot = EnsureAttached(key);
                        // Only sweep or window keys are probed. A Clean probe counts the slot as
                        // observed with default values and skips the full read, while Active or
                        // Unsupported falls through to the read.
                        bool skipRead = !namedOrAttached.Contains(key) &&
                            await ProbeSlotAsync(slot, readTimeout, allowLatch: !isAudit).ConfigureAwait(false) == ProbeOutcome.Clean;
                        if (skipRead)
                        {
                            observed.Add(key);
                            continue;
                        }

                        // False means the device sent no reply within readTimeout.
                        bool replied = await ReadSlotAsync(slot, readTimeout).ConfigureAwait(false);
                        if (!replied) continue; // NoReply: stays out of Observed
                        // Marks the slot for Cached observations and for read-order priority.
                        slot.EverRead = true;
                        observed.Add(key);
                        var v = LayerValuesReader.Read(slot.Partition, _defaults);
                        // Default-valued slots are reported only in Observed, not in Values.
                        if (!v.IsDefaultValues) values[key] = v;
                    }
                }
                finally
                {
                    // Slots that are neither named nor holding observed non-default values are detached.
                    foreach (var key in _slots.Keys.ToList())
                    {
                        // Named when the layer's mask has this channel's bit set: mask 0b10 names
                        // channel 1.
                        bool named = bits.TryGetValue(key.Layer, out byte mask) && (mask & (1 << key.Channel)) != 0;
                        // An unnamed slot that was observed with non-default values in this pass
                        // stays attached for a later call, such as FlushLayerAsync, to deal with.
                        bool orphanPendingFlush = observed.Contains(key) && values.ContainsKey(key);
                        // This runs over every attached slot, including ones attached by writes or
                        // reads, and it also runs when the loop throws.
                        if (!named && !orphanPendingFlush) Detach(key);
                    }
                }

                // Values holds only non-default slots, while Observed holds every slot that
                // replied or probed Clean.
                return new DeviceObservedState(DeviceKey, blobKnown, channels, bits, values.ToImmutable(), observed.ToImmutable());
            }
            finally
            {
                _observeLock.Release();
            }
        }

        /// <summary>
        /// Sends nothing to the device: it reports only slots read at least once whose channel is
        /// below the count, and it re-derives their values from each partition's current contents.
        /// </summary>
        private DeviceObservedState ObserveCached(bool blobKnown, ImmutableDictionary<GroupId, byte> bits, int channels)
        {
            var values = ImmutableDictionary.CreateBuilder<LayerKey, GroupValues>();
            var observed = ImmutableHashSet.CreateBuilder<LayerKey>();
            // Enumerates the concurrent dictionary directly; the caller already holds
            // _observeLock.
            foreach (var kv in _slots)
            {
                var key = kv.Key;
                var slot = kv.Value;
                if (key.Channel >= channels || !slot.EverRead) continue;
                observed.Add(key);
                var v = LayerValuesReader.Read(slot.Partition, _defaults);
                if (!v.IsDefaultValues) values[key] = v;
            }
            return new DeviceObservedState(DeviceKey, blobKnown, channels, bits, values.ToImmutable(), observed.ToImmutable())
            { Source = ObservationSource.Cache };
        }

        /// <summary>One layer read. NoReply returns false after the bounded wait; a disposed device
        /// surfaces as <see cref="DeviceOfflineException"/>.</summary>
        private async Task<bool> ReadSlotAsync(Slot slot, TimeSpan readTimeout)
        {
            // Sync resources are resolved on every read, and a failure to resolve them throws
            // DeviceIoException before any I/O.
            var syncInfo = SyncInfoOf(slot);
            try
            {
                // A new auditor is created for each read and disposed when it finishes.
                using (var auditor = _overlayable.Create(syncInfo))
                    return await auditor.Execute(readTimeout).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                // A disposed device object means the device has gone, so callers see it as offline
                // rather than as an I/O error.
                throw new DeviceOfflineException(DeviceKey);
            }
            catch (Exception ex) when (ex is not DeviceIoException)
            {
                // Any other failure is wrapped with the layer number and channel;
                // DeviceIoException passes through unchanged.
                throw new DeviceIoException($"Layer read failed for {slot.Layout.LayerNumber}/ch{slot.Channel.DeviceChannelNo}: {ex.Message}", ex);
            }
        }

        /// <summary>One batched probe: does this UNNAMED slot hold any non-default overlaid
        /// parameter? NoReply answers Unsupported (latching only when allowed).</summary>
        private async Task<ProbeOutcome> ProbeSlotAsync(Slot slot, TimeSpan readTimeout, bool allowLatch)
        {
            // Each of these three conditions means a full read follows instead of a probe.
            if (_probeable is null || !_options.ProbeUnnamedSlots || _probeUnsupported) return ProbeOutcome.Unsupported;

            // Parameters with no entity in this slot's partition are left out of the probe.
            var targets = ProbeParams
                .Select(p => OverlayParamMap.Entity(slot.Partition, p))
                .Where(e => e is not null)
                .Select(e => new LayerProbeTarget(e.ObjectNumber, e.MethodNumber, e.MethodDataType))
                .ToList();
            // With nothing to probe, the caller falls back to a full read.
            if (targets.Count == 0) return ProbeOutcome.Unsupported;

            var syncInfo = SyncInfoOf(slot);
            bool replied;
            try
            {
                using (var probe = _probeable.CreateProbe(syncInfo, targets))
                    replied = await probe.Execute(readTimeout).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                throw new DeviceOfflineException(DeviceKey);
            }
            catch (Exception ex) when (ex is not DeviceIoException)
            {
                throw new DeviceIoException($"Layer probe failed for {slot.Layout.LayerNumber}/ch{slot.Channel.DeviceChannelNo}: {ex.Message}", ex);
            }

            // A missing reply makes this slot take a full read; latching also stops probes of all
            // later slots, but only outside audits.
            if (!replied)
            {
                if (allowLatch) _probeUnsupported = true;
                return ProbeOutcome.Unsupported;
            }

            // Replied: any overlaid parameter that differs from its default makes the slot Active.
            var values = LayerValuesReader.Read(slot.Partition, _defaults);
            // Values are read from the slot's partition after the reply and compared against
            // GroupValues.Default for each ProbeParams entry.
            bool active = ProbeParams.Any(p => !GroupValues.AreEqual(values[p], GroupValues.Default[p]));
            return active ? ProbeOutcome.Active : ProbeOutcome.Clean;
        }

        /// <summary>
        /// Only Clean lets ObserveAsync skip the full read.
        /// </summary>
        private enum ProbeOutcome { Clean, Active, Unsupported }

        /// <summary>
        /// Resources are looked up by model, interface, channel number and layer number; a lookup
        /// failure is rethrown as DeviceIoException.
        /// </summary>
        private ILayerSyncInfo SyncInfoOf(Slot slot)
        {
            var info = _device.DeviceInfo;
            try
            {
                return _syncInfos.Fetch(info.ModelNo, info.InterfaceNo, slot.Channel.DeviceChannelNo, slot.Layout.LayerNumber);
            }
            catch (Exception ex)
            {
                throw new DeviceIoException($"No layer sync resources for model {info.ModelNo}.{info.InterfaceNo}: {ex.Message}", ex);
            }
        }

        // ---- writes ----

        public Task WriteMembershipAsync(ImmutableDictionary<GroupId, byte> bits, CancellationToken ct)
        {
            // Writes need a ready device, but they do not take the observe lock.
            RequireReady();
            // Fails when the layout has no membership blob entity at all.
            var blob = MembershipBlobReader.Find(_device) ?? throw new DeviceIoException("Device layout has no ControllerData entity.", null);
            // Also fails while the value is null or not exactly 64 bytes, so membership is written
            // only after the blob has been read from the device.
            if (blob.Value is not { Length: 64 })
                throw new DeviceIoException("Membership write deferred: the device's ControllerData blob has not been read yet.", null);
            try
            {
                // Encode receives the current 64-byte value along with the new bits, and its
                // result replaces the blob value.
                blob.Value = MembershipBlob.Encode(bits, blob.Value);
            }
            catch (Exception ex)
            {
                throw new DeviceIoException($"Membership write failed: {ex.Message}", ex);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Completes synchronously; errors are thrown before the returned task is created.
        /// </summary>
        public Task WriteOverlayAsync(int channel, GroupId layer, OverlayParam param, double value, CancellationToken ct)
        {
            RequireReady();
            // Attaches the slot when needed. The slot is unnamed unless the membership bits say
            // otherwise, so the next full observation detaches it unless it reads back non-default
            // values.
            var slot = EnsureAttached(new LayerKey(channel, layer));
            var entity = OverlayParamMap.Entity(slot.Partition, param);
            // A parameter with no entity on this variant is dropped without error.
            if (entity is null) return Task.CompletedTask; // param with no entity on this variant: drop
            try
            {
                // The value is converted to device units through the overlay defaults before it is
                // written.
                LayerEntityWriter.Write(entity, _defaults.ToUnits(param, value), force: true);
            }
            catch (Exception ex)
            {
                throw new DeviceIoException($"Overlay write failed ch{channel}/{layer} {param}: {ex.Message}", ex);
            }
            return Task.CompletedTask;
        }

        public Task FlushLayerAsync(int channel, GroupId layer, CancellationToken ct)
        {
            RequireReady();
            var key = new LayerKey(channel, layer);
            // A flush of an unattached layer first attaches it just to reset it.
            var slot = EnsureAttached(key);
            try
            {
                // Writes each mapped entity back to its default units.
                foreach (var (param, entity) in OverlayParamMap.All(slot.Partition))
                    LayerEntityWriter.Write(entity, _defaults.DefaultUnits(param), force: true);

                // Explicit firmware clear is opt-in.
                if (_options.RequestFirmwareFlush)
                {
                    // Clear failures are swallowed, so the flush still succeeds after the
                    // default-value writes.
                    try { _overlayable.Clear(slot.Channel, layer.Value); }
                    catch (Exception) { /* non-fatal */ }
                }
            }
            catch (Exception ex)
            {
                // When a default write fails, control never reaches Detach, so the slot stays
                // attached.
                throw new DeviceIoException($"Flush failed ch{channel}/{layer}: {ex.Message}", ex);
            }
            // Reached only after every default write succeeds.
            Detach(key); // drop our overlay attachment
            return Task.CompletedTask;
        }

        // ---- base and overlay value access ----

        public Task<double> ReadBaseAsync(int channel, OverlayParam param, CancellationToken ct)
        {
            // Needs no attached slot or readiness check; a missing channel, or one that is not an
            // IInputDspModel, throws ArgumentOutOfRangeException.
            var channelModel = ChannelAt(channel) as IInputDspModel
                ?? throw new ArgumentOutOfRangeException(nameof(channel));
            // Searches the channel's own values first, then the entities in its EQ curve groups,
            // matching on exact runtime type, so subclasses of the mapped type do not match.
            var entity = channelModel.Values.FirstOrDefault(e => e.GetType() == BaseEntityType(param))
                ?? channelModel.EqCurveParameters.SelectMany(g => g.Values).FirstOrDefault(e => e.GetType() == BaseEntityType(param));
            // Returns 0 when neither search finds an entity.
            return Task.FromResult(entity == null ? 0d : OverlayParamMap.ReadUnits(entity));
        }

        public Task<double> ReadOverlayAsync(int channel, GroupId layer, OverlayParam param, CancellationToken ct)
        {
            // Attaches the slot as a side effect, without a readiness check, and returns 0 when
            // the partition has no entity for the parameter.
            var slot = EnsureAttached(new LayerKey(channel, layer));
            var entity = OverlayParamMap.Entity(slot.Partition, param);
            return Task.FromResult(entity is null ? 0d : OverlayParamMap.ReadUnits(entity));
        }

        /// <summary>
        /// Only Gain, Delay and Mute map to a specific base entity type; every other parameter maps
        /// to EntityBase.
        /// </summary>
        private static Type BaseEntityType(OverlayParam p) => p switch
        {
            OverlayParam.Gain => typeof(InputGain),
            OverlayParam.Delay => typeof(InputDelayTime),
            OverlayParam.Mute => typeof(InputMute),
            _ => typeof(EntityBase)
        };

        // ---- slot lifecycle ----

        private Slot EnsureAttached(LayerKey key)
        {
            // Lock-free fast path for slots that are already attached.
            if (_slots.TryGetValue(key, out var existing)) return existing;
            lock (_slotLock)
            {
                // Checked again under the lock, because another thread may have attached the slot
                // in the meantime.
                if (_slots.TryGetValue(key, out existing)) return existing;

                // The number must match a channel that is present in the layout, not merely one
                // below LayeredChannelCount.
                var channel = ChannelAt(key.Channel)
                    ?? throw new DeviceIoException($"Device has no layered channel {key.Channel}.", null);
                var info = _device.DeviceInfo;
                ILayerModelLayout layout;
                // Any fetch failure becomes DeviceIoException, which carries the model, interface,
                // channel and layer.
                try { layout = _layers.Fetch(info.ModelNo, info.InterfaceNo, channel.DeviceChannelNo, key.Layer.Value); }
                catch (Exception ex) { throw new DeviceIoException($"No layer model for {info.ModelNo}.{info.InterfaceNo} ch{channel.DeviceChannelNo} layer {key.Layer.Value}: {ex.Message}", ex); }

                // Add → partition → (fail: remove, undo) → publish: the slot is only
                // PUBLISHED complete - AttachedSlots observers never see a half-built layer.
                try { _overlayable.Add(layout); }
                catch (ObjectDisposedException) { throw new DeviceOfflineException(DeviceKey); }
                catch (Exception ex) { throw new DeviceIoException($"Attaching layer {key} failed: {ex.Message}", ex); }

                LayerGroupPartition partition;
                try { partition = _partitioner().Parse(layout, channel); }
                catch (Exception ex)
                {
                    // Undoes the Add so the device is not left holding a layout with no slot;
                    // errors from the undo are ignored.
                    try { _overlayable.Remove(layout); } catch { /* best-effort undo */ }
                    throw new DeviceIoException($"Partitioning layer {key} failed: {ex.Message}", ex);
                }

                var slot = new Slot { Layout = layout, Channel = channel, Partition = partition };
                // The slot is published only after both Add and partitioning succeed.
                _slots[key] = slot;
                return slot;
            }
        }

        /// <summary>
        /// Detaching a key that is not attached does nothing.
        /// </summary>
        private void Detach(LayerKey key)
        {
            lock (_slotLock)
            {
                if (!_slots.TryRemove(key, out var slot)) return;
                // The dictionary entry is removed first, so the gateway forgets the slot even when
                // removing the layout from the device fails.
                try { _overlayable.Remove(slot.Layout); } catch { /* best-effort: device may already be gone */ }
            }
        }

        /// <summary>Drop every attached slot and clear the probe latch.</summary>
        internal void ResetSlots()
        {
            // Detaches every slot and then re-enables probing.
            foreach (var key in _slots.Keys.ToList()) Detach(key);
            _probeUnsupported = false;
        }

        private void RequireReady()
        {
            // Also fails after Dispose, whatever state the device reports.
            if (_disposed || !_device.IsReady) throw new DeviceOfflineException(DeviceKey);
        }

        public void Dispose()
        {
            // A second call does nothing.
            if (_disposed) return;
            // Set before detaching, so any later RequireReady throws DeviceOfflineException.
            _disposed = true;
            foreach (var key in _slots.Keys.ToList()) Detach(key);
        }

        /// <summary>
        /// Holds the layout added to the device, its partition and its channel.
        /// </summary>
        private sealed class Slot
        {
            public ILayerModelLayout Layout;
            public LayerGroupPartition Partition;
            public IInputChannel Channel;
            /// <summary>
            /// Starts false on every new slot, so detaching and re-attaching a key hides it from
            /// Cached observations until it is read again.
            /// </summary>
            public volatile bool EverRead;
        }
    }
}
