using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.Groups.Core;

/// <summary>
/// The groups resolver: one coordinator per deployment. Attach one
/// <see cref="IDeviceGateway"/> per device, point it at a
/// <see cref="GroupsStore"/>, and call <see cref="TickAsync"/> (sweep) or bind
/// it to the store’s <c>Changed</c> (event). Devices stay autonomous: you can
/// skip any device on a tick, and it catches up on the next.
/// </summary>
public sealed class GroupsCoordinator : IDisposable
{
    private readonly GroupsStore _store;
    private readonly DeviceExecutorOptions _executorOptions;

    /// <summary>
    /// Stores each gateway with its executor so both are removed together and
    /// RemoveDevice(IDeviceGateway) can compare the gateway by reference.
    /// </summary>
    private readonly ConcurrentDictionary<string, (IDeviceGateway Gateway, DeviceExecutor Executor)> _devices
        = new(StringComparer.Ordinal);

    // The most recent observation of each device, kept until the device is removed.
    private readonly ConcurrentDictionary<string, DeviceObservedState> _lastObserved
        = new(StringComparer.Ordinal);

    public GroupsCoordinator(GroupsStore store, DeviceExecutorOptions? executorOptions = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _executorOptions = executorOptions ?? new DeviceExecutorOptions();
    }

    public GroupsStore Store => _store;

    /// <summary>
    /// Optional hook passed to the reconciler to canonicalise group values
    /// before reconciliation.
    /// </summary>
    public Func<GroupValues, GroupValues>? Canonicalise { get; set; }

    /// <summary>
    /// Maximum number of device ticks in flight at once during <see cref="TickAsync"/>.
    /// </summary>
    public int MaxTickConcurrency { get; set; } = 16;

    /// <summary>Sync failures from any attached device, forwarded from their executors.</summary>
    public event EventHandler<SyncFailedEventArgs>? SyncFailed;

    public IReadOnlyCollection<string> Devices => _devices.Keys.ToList();

    public bool IsAttached(string deviceKey) => _devices.ContainsKey(deviceKey);

    public void AddDevice(IDeviceGateway gateway)
    {
        var executor = new DeviceExecutor(gateway, _executorOptions);
        // Failures are re-raised with the coordinator as sender, so subscribers get all devices'
        // failures from one place.
        executor.SyncFailed += (_, e) => SyncFailed?.Invoke(this, e);
        // The executor exists before the key is claimed, so on a duplicate key it is disposed here
        // before the throw.
        if (!_devices.TryAdd(gateway.DeviceKey, (gateway, executor)))
        {
            executor.Dispose();
            throw new InvalidOperationException($"Device '{gateway.DeviceKey}' already added.");
        }
    }

    /// <summary>
    /// Remove a device by key. Prefer <see cref="RemoveDevice(IDeviceGateway)"/>
    /// when gateway lifetimes may recycle keys — a plain <c>Remove(key)</c> from
    /// a racing old-gateway disposal can evict a freshly attached gateway.
    /// </summary>
    public void RemoveDevice(string deviceKey)
    {
        if (_devices.TryRemove(deviceKey, out var entry)) entry.Executor.Dispose();
        _lastObserved.TryRemove(deviceKey, out _);
    }

    /// <summary>
    /// Remove <paramref name="gateway"/> only if it is still the registered
    /// owner for its key. Returns whether this gateway was attached. The check
    /// and remove are atomic (entry-conditional), so a stale owner cannot
    /// evict a newer gateway that reused the key.
    /// </summary>
    public bool RemoveDevice(IDeviceGateway gateway)
    {
        if (!_devices.TryGetValue(gateway.DeviceKey, out var entry)) return false;
        if (!ReferenceEquals(entry.Gateway, gateway)) return false;
        // Removes only if the stored tuple is still the one read above. If the key was re-added in
        // between, the removal fails and the newer entry stays.
        if (!((ICollection<KeyValuePair<string, (IDeviceGateway, DeviceExecutor)>>)_devices)
            .Remove(new KeyValuePair<string, (IDeviceGateway, DeviceExecutor)>(
                gateway.DeviceKey, entry)))
            return false;
        // Disposed only after the entry has left the map, so no other caller can reach this
        // executor through the coordinator.
        entry.Executor.Dispose();
        _lastObserved.TryRemove(gateway.DeviceKey, out _);
        return true;
    }

    /// <summary>The attached gateway for a device key, or null if not attached.</summary>
    public IDeviceGateway? GatewayOf(string deviceKey) =>
        _devices.TryGetValue(deviceKey, out var entry) ? entry.Gateway : null;

    /// <summary>The state observed on the most recent tick of a device, or null.</summary>
    public DeviceObservedState? LastObserved(string deviceKey) =>
        _lastObserved.TryGetValue(deviceKey, out var observed) ? observed : null;

    /// <summary>Intents in flight to a device, in dispatch order.</summary>
    public IReadOnlyList<DeviceIntent> Pending(string deviceKey) =>
        _devices.TryGetValue(deviceKey, out var entry) ? entry.Executor.Pending : Array.Empty<DeviceIntent>();

    /// <summary>
    /// One reconciliation sweep: observe and apply every attached device
    /// concurrently, at most <see cref="MaxTickConcurrency"/> at a time, then join.
    /// </summary>
    public async Task<IReadOnlyList<DeviceTickResult>> TickAsync(CancellationToken ct = default, ObserveScope scope = default)
    {
        // Ordinal order fixes the result layout: in both paths results follow the order of keys,
        // and a key removed after the snapshot has no result.
        var keys = _devices.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
        if (keys.Count == 0) return Array.Empty<DeviceTickResult>();
        // Values below 1 are treated as 1, so the semaphore always admits at least one tick.
        int max = Math.Max(1, MaxTickConcurrency);
        // With no room for parallelism, ticks run inline in key order without Task.Run or the
        // semaphore.
        if (max == 1 || keys.Count == 1)
        {
            var seq = new List<DeviceTickResult>(keys.Count);
            foreach (string key in keys)
            {
                try { seq.Add(await TickDeviceAsync(key, ct, scope).ConfigureAwait(false)); }
                catch (KeyNotFoundException) when (!_devices.ContainsKey(key)) { }
            }
            return seq;
        }

        var results = new DeviceTickResult[keys.Count];
        var ticked = new bool[keys.Count];
        using var gate = new SemaphoreSlim(max, max);
        // Every task is started at once; the semaphore, not this loop, limits how many ticks run.
        var tasks = new Task[keys.Count];
        for (int i = 0; i < keys.Count; i++)
        {
            // Copied per iteration so each closure writes its own slot, not the loop's final
            // index.
            int idx = i;
            string key = keys[i];
            tasks[i] = Task.Run(async () =>
            {
                await gate.WaitAsync(ct).ConfigureAwait(false);
                // Released in finally so a failing tick does not hold a slot. Its exception
                // surfaces from WhenAll.
                try
                {
                    results[idx] = await TickDeviceAsync(key, ct, scope).ConfigureAwait(false);
                    ticked[idx] = true;
                }
                catch (KeyNotFoundException) when (!_devices.ContainsKey(key)) { }
                finally { gate.Release(); }
            }, ct);
        }
        // A key removed after the snapshot above is skipped and leaves no result.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        return results.Where((_, i) => ticked[i]).ToList();
    }

    /// <summary>
    /// One device tick — observe, reconcile against the current document, apply.
    /// Call it directly to interleave ticks deterministically.
    /// </summary>
    public Task<DeviceTickResult> TickDeviceAsync(
        string deviceKey, CancellationToken ct = default, ObserveScope scope = default) =>
        TickDeviceAsync(deviceKey, ct, scope, holdBack: null);

    /// <summary>
    /// One device tick that leaves out every intent whose group
    /// <paramref name="holdBack"/> selects. An excluded intent is not sent;
    /// it is derived again on a later tick.
    /// </summary>
    public async Task<DeviceTickResult> TickDeviceAsync(
        string deviceKey, CancellationToken ct, ObserveScope scope, Func<GroupId, bool>? holdBack)
    {
        if (!_devices.TryGetValue(deviceKey, out var entry))
            throw new KeyNotFoundException(deviceKey);

        var clock = Stopwatch.StartNew();
        // Offline and IO failures do not throw here; they come back as an Offline state, which is
        // still reconciled and applied.
        DeviceObservedState observed = await ObserveAsync(entry.Gateway, ct, scope).ConfigureAwait(false);
        var observeElapsed = clock.Elapsed;

        // A gateway may be replaced under the same key. Only record the
        // observation while the gateway that produced it is still attached.
        if (_devices.TryGetValue(deviceKey, out var now) && ReferenceEquals(now.Gateway, entry.Gateway))
            _lastObserved[deviceKey] = observed;

        // The document is read after observing, so reconciliation uses the latest desired state at
        // that point.
        GroupsDocument doc = _store.Document;
        IReadOnlyList<DeviceIntent> intents = Reconciler.Reconcile(doc, observed, Canonicalise);
        // Held-back intents are dropped only from this tick. They are derived again while the
        // document and device still differ.
        if (holdBack is not null)
            intents = intents.Where(i => !holdBack(GroupOf(i))).ToList();

        clock.Restart();
        ExecutionResult exec = await entry.Executor.ApplyAsync(observed, intents, ct).ConfigureAwait(false);
        return new DeviceTickResult(deviceKey, observed, intents, exec)
        {
            ObserveElapsed = observeElapsed,
            ApplyElapsed = clock.Elapsed,
            Scope = scope,
        };
    }

    /// <summary>
    /// Only these three intent kinds carry a group; any other kind makes a holdBack filter throw.
    /// </summary>
    private static GroupId GroupOf(DeviceIntent intent) => intent switch
    {
        DeviceIntent.SetMembershipBit m => m.Group,
        DeviceIntent.WriteOverlay     o => o.Layer,
        DeviceIntent.FlushLayer       f => f.Layer,
        _ => throw new NotSupportedException($"Intent {intent.GetType().Name} has no group"),
    };

    private static async Task<DeviceObservedState> ObserveAsync(
        IDeviceGateway gateway, CancellationToken ct, ObserveScope scope)
    {
        // Not-ready and the two device exceptions count as offline. Cancellation and any other
        // exception propagate to the caller.
        try
        {
            if (!await gateway.IsReadyAsync(ct).ConfigureAwait(false))
                return DeviceObservedState.Offline(gateway.DeviceKey, gateway.LayeredChannelCount);
            return await gateway.ObserveAsync(ct, scope).ConfigureAwait(false);
        }
        catch (DeviceOfflineException) { return DeviceObservedState.Offline(gateway.DeviceKey, gateway.LayeredChannelCount); }
        catch (DeviceIoException) { return DeviceObservedState.Offline(gateway.DeviceKey, gateway.LayeredChannelCount); }
    }

    /// <summary>Convergence is level-triggered: a periodic sweep is the safety net.</summary>
    public async Task RunSweepAsync(TimeSpan period, CancellationToken ct)
    {
        // Task.Delay throws on cancellation, so the loop normally ends with
        // OperationCanceledException. A throwing sweep also ends the loop.
        while (!ct.IsCancellationRequested)
        {
            await TickAsync(ct).ConfigureAwait(false);
            await Task.Delay(period, ct).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
        foreach (var entry in _devices.Values) entry.Executor.Dispose();
        _devices.Clear();
    }
}
