/*
 * Drives all registered meter targets from one DispatcherTimer at Render priority and passes every
 * target the same Stopwatch timestamp on each tick. The timer runs only while at least one target
 * is registered. Its interval follows MeterRenderingConfiguration.IntervalMs and is reapplied on
 * any static property change of that class. Register and Unregister must run on the thread that
 * owns the timer, which is the thread where this class was first used.
 */
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;

namespace Daltetia.Controls;

/// <summary>
/// Single ticker that batches all visible meter targets each frame.
/// </summary>
public sealed class MeterRenderCoordinator
{
    private readonly DispatcherTimer _timer;
    private readonly HashSet<IMeterRenderTarget> _targets = new();
    /// <summary>
    /// Ticks loop over this array rather than the set, so a target that registers or unregisters
    /// from inside RenderMeterFrame does not disturb the loop. The array is rebuilt on the next
    /// tick after any change.
    /// </summary>
    private IMeterRenderTarget[] _snapshot = Array.Empty<IMeterRenderTarget>();
    private bool _snapshotStale;

    private MeterRenderCoordinator()
    {
        _timer = new(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(MeterRenderingConfiguration.IntervalMs)
        };

        _timer.Tick += OnTick;
        MeterRenderingConfiguration.StaticPropertyChanged +=
            (s, e) => _timer.Interval = TimeSpan.FromMilliseconds(MeterRenderingConfiguration.IntervalMs);
    }

    public void Register(IMeterRenderTarget target)
    {
        if (target is null)
        {
            return;
        }

        _timer.Dispatcher.VerifyAccess();
        // A duplicate registration returns early, so each target is called once per tick.
        if (!_targets.Add(target))
        {
            return;
        }

        _snapshotStale = true;

        // A count of 1 here means the set has just gone from empty to one target.
        if (_targets.Count == 1)
        {
            _timer.Start();
        }
    }

    public void Unregister(IMeterRenderTarget target)
    {
        if (target is null)
        {
            return;
        }

        _timer.Dispatcher.VerifyAccess();
        if (!_targets.Remove(target))
        {
            return;
        }

        _snapshotStale = true;

        if (_targets.Count == 0)
        {
            _timer.Stop();
        }
    }

    private void OnTick(object sender, EventArgs e)
    {
        if (_snapshotStale)
        {
            _snapshot = new IMeterRenderTarget[_targets.Count];
            _targets.CopyTo(_snapshot);
            _snapshotStale = false;
        }

        var timestamp = Stopwatch.GetTimestamp();
        for (var i = 0; i < _snapshot.Length; i++)
        {
            try
            {
                _snapshot[i].RenderMeterFrame(timestamp);
            }
            catch (Exception ex)
            {
                // track only; one faulty target must not stop the others
                Trace.WriteLine($"MeterRenderCoordinator: {ex}");
            }
        }
    }

    public static MeterRenderCoordinator Instance { get; } = new();
}
