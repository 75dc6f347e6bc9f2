/*
 * Applies a batch of device intents to one device through its gateway, with a per-device lock so
 * calls on this executor run one at a time. ApplyAsync checks the baseline and channels, waits for
 * the lock and for the device to be ready, then has Coalesce turn the intents into gateway
 * operations. TryWithRetryAsync runs those operations in order. The first operation that still
 * fails ends the run, and its intents plus those of later operations go into Pending and
 * Remaining. Pending is replaced by each call that returns a result, so it only reflects the
 * latest batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.Groups.Core;

public sealed class DeviceExecutorOptions
{
    /// <summary>
    /// Attempts per coalesced operation, counting the first one; a device-offline error is never
    /// retried, whatever this value is.
    /// </summary>
    public int MaxAttempts { get; init; } = 3;
    /// <summary>
    /// Limit for each attempt; with the defaults an operation can take about 15 seconds before it
    /// counts as failed, since attempts follow one another with no delay.
    /// </summary>
    public TimeSpan OperationTimeout { get; init; } = TimeSpan.FromSeconds(5);
    /// <summary>
    /// How long ApplyAsync waits for the device lock before it gives up and returns Pending.
    /// </summary>
    public TimeSpan LockTimeout { get; init; } = TimeSpan.FromSeconds(30);
}

public sealed record ExecutionResult(
    ExecutionOutcome Outcome,
    IReadOnlyList<DeviceIntent> Applied,
    IReadOnlyList<DeviceIntent> Remaining,
    Exception? Error)
{
    /// <summary>
    /// Returned for an empty intent list, where no lock is taken and no gateway call is made.
    /// </summary>
    public static readonly ExecutionResult None = new(ExecutionOutcome.Nothing, [], [], null);
}
/// <summary>
/// Raised once for each intent covered by an operation that failed for a reason other than the
/// device being offline.
/// </summary>
public sealed class SyncFailedEventArgs(string deviceKey, DeviceIntent intent, Exception error) : EventArgs
{
    public string DeviceKey { get; } = deviceKey;
    public DeviceIntent Intent { get; } = intent;
    public Exception Error { get; } = error;
}

public sealed class DeviceExecutor : IDisposable
{
    private readonly IDeviceGateway _gateway;
    private readonly DeviceExecutorOptions _options;
    /// <summary>
    /// Lets one ApplyAsync at a time past the lock, so two calls on this executor never interleave
    /// their gateway writes.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    /// <summary>
    /// Intents left unapplied by the latest call that returned; empty after full success or an
    /// empty batch.
    /// </summary>
    private IReadOnlyList<DeviceIntent> _pending = [];

    public event EventHandler<SyncFailedEventArgs>? SyncFailed;

    public DeviceExecutor(IDeviceGateway gateway, DeviceExecutorOptions? options = null)
    {
        _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        _options = options ?? new DeviceExecutorOptions();
    }

    public string DeviceKey => _gateway.DeviceKey;
    public IReadOnlyList<DeviceIntent> Pending => _pending;

    /// <summary>
    /// Apply intents against the supplied baseline. The baseline is the caller's
    /// responsibility.
    /// </summary>
    public async Task<ExecutionResult> ApplyAsync(
        DeviceObservedState baseline,
        IReadOnlyList<DeviceIntent> intents,
        CancellationToken ct = default)
    {
        if (baseline.DeviceKey != _gateway.DeviceKey)
        {
            throw new ArgumentException(
                $"Baseline is for '{baseline.DeviceKey}', executor is for '{_gateway.DeviceKey}'.",
                nameof(baseline));
        }

        foreach (DeviceIntent intent in intents)
        {
            // Every intent is checked before anything is locked or written, so one bad channel
            // rejects the whole batch with nothing applied.
            if (intent.Channel < 0 || intent.Channel >= _gateway.LayeredChannelCount)
            {
                throw new InvalidOperationException(
                    $"Unsafe intent {intent}: channel is not layered on '{DeviceKey}' " +
                    $"({_gateway.LayeredChannelCount} inputs).");
            }
        }

        if (intents.Count == 0)
        {
            // An empty batch clears Pending without taking the lock.
            _pending = [];
            return ExecutionResult.None;
        }

        if (!await _lock.WaitAsync(_options.LockTimeout, ct).ConfigureAwait(false))
        {
            // The whole batch is kept as pending, since nothing was attempted.
            _pending = intents;
            return new ExecutionResult(ExecutionOutcome.Pending, [], intents, new TimeoutException("Per-device lock timeout."));
        }

        try
        {
            // A device that is not ready is not an error: the batch is kept as pending and Error
            // stays null.
            if (!await _gateway.IsReadyAsync(ct).ConfigureAwait(false))
            {
                _pending = intents;
                return new ExecutionResult(ExecutionOutcome.Pending, [], intents, null);
            }

            List<DeviceIntent> applied = [];
            List<(Func<CancellationToken, Task> op, List<DeviceIntent> covers)> ops = Coalesce(baseline, intents);

            foreach ((Func<CancellationToken, Task> op, List<DeviceIntent> covers) in ops)
            {
                (bool ok, Exception? error) = await TryWithRetryAsync(op, ct).ConfigureAwait(false);
                if (ok)
                {
                    applied.AddRange(covers);
                    continue;
                }

                // Remaining holds the intents of the failed operation and of every later one;
                // Except uses the intents' equality and yields distinct items.
                List<DeviceIntent> remaining = [.. intents.Except(applied)];
                _pending = remaining;

                // Offline means the batch can be retried later, so no SyncFailed events are raised
                // and the outcome is Pending rather than Failed.
                if (error is DeviceOfflineException)
                    return new ExecutionResult(ExecutionOutcome.Pending, applied, remaining, error);

                // Only the failed operation's intents are reported; intents of later operations
                // were never tried, so they appear in Remaining but raise no event.
                foreach (DeviceIntent intent in covers)
                    SyncFailed?.Invoke(this, new SyncFailedEventArgs(DeviceKey, intent, error!));

                return new ExecutionResult(ExecutionOutcome.Failed, applied, remaining, error);
            }

            _pending = [];
            return new ExecutionResult(ExecutionOutcome.Applied, applied, [], null);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Builds operations in a fixed order whatever the input order: one membership write, then each
    /// overlay write, then each flush. Each entry pairs an operation with the intents it settles,
    /// so success or failure is tracked per intent.
    /// </summary>
    private List<(Func<CancellationToken, Task> op, List<DeviceIntent> covers)> Coalesce(
        DeviceObservedState baseline,
        IReadOnlyList<DeviceIntent> intents)
    {
        List<(Func<CancellationToken, Task>, List<DeviceIntent>)> ops = [];

        // All membership bits collapse into one blob write. Multiple SetMembership
        // intents against the same group compose into a final value on this blob.
        List<DeviceIntent.SetMembershipBit> memberships = [.. intents.OfType<DeviceIntent.SetMembershipBit>()];
        if (memberships.Count > 0)
        {
            ImmutableDictionary<GroupId, byte>.Builder builder = baseline.MembershipBits.ToBuilder();
            foreach (DeviceIntent.SetMembershipBit m in memberships)
            {
                // Example: with baseline bits 0b101 for a group, setting channel 1 gives 0b111 and
                // then clearing channel 0 gives 0b110; a later intent for the same bit overrides
                // an earlier one.
                byte current = builder.TryGetValue(m.Group, out byte bits) ? bits : (byte)0;
                byte next = m.Value ? (byte)(current | (1 << m.Channel)) : (byte)(current & ~(1 << m.Channel));
                // A group whose mask drops to zero is removed from the blob rather than written as
                // zero.
                if (next == 0) builder.Remove(m.Group);
                else builder[m.Group] = next;
            }

            ImmutableDictionary<GroupId, byte> blob = builder.ToImmutable();
            // The whole map, baseline groups included, is written in one call, so all membership
            // intents succeed or fail together.
            ops.Add((ct => _gateway.WriteMembershipAsync(blob, ct), [.. memberships.Cast<DeviceIntent>()]));
        }

        foreach (DeviceIntent.WriteOverlay overlay in intents.OfType<DeviceIntent.WriteOverlay>())
        {
            // foreach gives each iteration its own variable, so each lambda writes its own
            // overlay.
            ops.Add((ct => _gateway.WriteOverlayAsync(overlay.Channel, overlay.Layer, overlay.Param, overlay.Value, ct), [overlay]));
        }

        foreach (DeviceIntent.FlushLayer flush in intents.OfType<DeviceIntent.FlushLayer>())
        {
            ops.Add((ct => _gateway.FlushLayerAsync(flush.Channel, flush.Layer, ct), [flush]));
        }

        return ops;
    }

    /// <summary>
    /// Runs op up to MaxAttempts times, each time under a fresh token that either the caller's
    /// token or OperationTimeout cancels.
    /// </summary>
    private async Task<(bool ok, Exception? error)> TryWithRetryAsync(Func<CancellationToken, Task> op, CancellationToken ct)
    {
        Exception? last = null;
        for (int attempt = 1; attempt <= _options.MaxAttempts; attempt++)
        {
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(_options.OperationTimeout);
            try
            {
                await op(timeout.Token).ConfigureAwait(false);
                return (true, null);
            }
            catch (DeviceOfflineException ex)
            {
                // Offline is returned at once, without further attempts.
                return (false, ex);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Caller cancellation propagates out of ApplyAsync, and its finally block still
                // releases the lock.
                throw;
            }
            catch (OperationCanceledException ex)
            {
                // A timeout of this attempt alone counts as an I/O error and is retried.
                last = new DeviceIoException("Operation timed out.", ex);
            }
            catch (DeviceIoException ex)
            {
                last = ex;
            }
        }

        // Returns the last attempt's error; exceptions other than those caught here propagate to
        // the caller.
        return (false, last);
    }

    public void Dispose()
    {
    }
}
