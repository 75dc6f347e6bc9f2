/*
 * Checks that a device has reported every expected value for one layer. It subscribes to the
 * endpoint's scalar messages, requests the values, and matches each reply's key against a
 * dictionary of expected keys. The event handler queues messages on an unbounded channel, and a
 * consumer task drains them, with a lock coordinating the handler with completion and
 * unsubscription. An idle timer, restarted after each expected reply, cancels the consumer when
 * replies stop; Execute also sets a hard deadline. Success is reported through Execute's result or
 * Start's synchronised callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
  internal sealed class LayerSyncAuditor : ILayerSynchronisationAuditor, IDisposable
  {
    internal IGarsanixEndpoint _endpoint;
    public List<IInboundScalarBinding> Bindings { get; internal set; }
    public IFetchInputChannelLayerValuesCommand FetchLayerCommand { get; internal set; }
    internal ILayerSyncInfo LayerSyncInfo;
    private CancellationTokenSource _cancelSource;
    private SyncTrackingItemKeyFormatter _keyFormatter;
    private Channel<QueueItem> _garsanixMessages;
    private int _parsedCount;
    private Action _resetTimer;
    private Action _stopTimer;
    private Action _synchronised;
    /// <summary>
    /// Guards the channel-completion check against writes and unsubscription, so the handler does
    /// not write after the consumer has completed the writer.
    /// </summary>
    private readonly object _syncRoot;
    private Action _timedOut;
    private long _timeoutPeriodMillisecs;
    private Timer _timeOutTimer;

    private Timer _hardDeadlineTimer;

    private Task<bool> _consumerTask;
    internal IReadOnlyCollection<LayerProbeTarget> ProbeTargets { get; set; }
    private bool _isDisposed = false;

    public LayerSyncAuditor()
    {
      _syncRoot = new object();
    }

    /// <summary>
    /// Pairs a reply with the key the formatter produced for it, so the consumer can look it up
    /// without parsing it again.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Key} {Message}")]
    private struct QueueItem
    {
      public string Key;
      public GarsanixScalarMessageEventArgs Message;
    }

    public async Task<bool> Execute(TimeSpan timeoutPeriod)
    {
      if (timeoutPeriod <= TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException(nameof(timeoutPeriod));
      }

      // The formatter must exist before ExpectedItems runs, since expected keys and reply keys
      // both come from it.
      _keyFormatter = new SyncTrackingItemKeyFormatter();
      var expectedItems = ExpectedItems();
      _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;

      // Created disabled; the consumer starts it through _resetTimer after sending its requests.
      _timeOutTimer = new Timer(TimedOutHandler, null, Timeout.Infinite, Timeout.Infinite);
      _resetTimer = () =>
      {
        if (!_garsanixMessages.Reader.Completion.IsCompleted)
        {
          _timeOutTimer.Change(_timeoutPeriodMillisecs, Timeout.Infinite);
        }
      };
      _stopTimer = () =>
      {
        if (!_garsanixMessages.Reader.Completion.IsCompleted)
        {
          _timeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
          _hardDeadlineTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
      };

      _cancelSource = new CancellationTokenSource();
      _garsanixMessages = Channel.CreateUnbounded<QueueItem>();

      // Allows one idle period per expected item plus one. For example, a 2 s timeout with 4
      // expected items gives a 10 s overall limit, so a slow trickle of replies cannot keep
      // resetting the idle timer past that limit.
      long hardDeadlineMillisecs = _timeoutPeriodMillisecs * (expectedItems.Count + 1);
      _hardDeadlineTimer = new Timer(TimedOutHandler, null, hardDeadlineMillisecs, Timeout.Infinite);

      // Subscribing before the consumer sends its requests means replies that arrive straight away
      // are not lost.
      _endpoint.ScalarMessageReceived += Connection_ScalarMessageReceived;
      return await Task.Run(() => Consumer(expectedItems));
    }

    /// <summary>
    /// Works like Execute but reports through callbacks and sets no hard deadline. Its timer
    /// actions do not check channel completion, and the returned task carries the consumer's
    /// result.
    /// </summary>
    public Task Start(TimeSpan timeoutPeriod, Action synchronised, Action timedOut)
    {
      if (timeoutPeriod <= TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException(nameof(timeoutPeriod));
      }

      _timedOut = timedOut ?? throw new ArgumentNullException(nameof(timedOut));
      _synchronised = synchronised ?? throw new ArgumentNullException(nameof(synchronised));
      _keyFormatter = new SyncTrackingItemKeyFormatter();
      Dictionary<string, ILayerMemberInfo> expectedItems = ExpectedItems();
      _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;

      _timeOutTimer = new Timer(TimedOutHandler, null,
                                Timeout.Infinite, Timeout.Infinite);
      _resetTimer = () =>
      {
        _timeOutTimer.Change(_timeoutPeriodMillisecs,
                             Timeout.Infinite);
      };
      _stopTimer = () =>
      {
        _timeOutTimer.Change(Timeout.Infinite,
                             Timeout.Infinite);
      };

      _cancelSource = new CancellationTokenSource();
      _garsanixMessages = Channel.CreateUnbounded<QueueItem>();
      _endpoint.ScalarMessageReceived += Connection_ScalarMessageReceived;
      return Task.Run(() => Consumer(expectedItems));
    }

    private void Connection_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
    {
      lock (_syncRoot)
      {
        // Drops replies once the queue is completed or cancelled, and drops any reply for another
        // layer.
        if (_garsanixMessages.Reader.Completion.IsCompleted ||
            _cancelSource.IsCancellationRequested ||
            e.LayerNumber != LayerSyncInfo.LayerNumber)
        {
          return;
        }

        _parsedCount++;
        _garsanixMessages.Writer.TryWrite(new QueueItem { Key = _keyFormatter.Parse(e), Message = e });
      }
    }

    private async Task<bool> Consumer(Dictionary<string, ILayerMemberInfo> expectedItems)
    {
      Console.WriteLine(
                        String.Format(Resources.String24, LayerSyncInfo.LayerNumber,
                                      LayerSyncInfo.DeviceChannelNo));
      try
      {
        // Requests go out before the idle timer starts. Only expected replies restart the timer;
        // unknown keys are logged but do not extend the wait.
        RequestValues();
        _resetTimer();
        await foreach (var q in _garsanixMessages.Reader.ReadAllAsync(_cancelSource.Token))
        {
          lock (_syncRoot)
          {
            if (_garsanixMessages.Reader.Completion.IsCompleted)
            {
              UnsubscribeMessageRecv();
              break;
            }
          }

          if (expectedItems.ContainsKey(q.Key))
          {
            Console.WriteLine(String.Format(Resources.String23, LayerSyncInfo.LayerNumber,
                                            q.Key, q.Message.Payload));
            // Each key is removed on its first match, so a repeated reply for the same key is
            // logged as unexpected.
            expectedItems.Remove(q.Key);
            if (expectedItems.Any())
            {
              _resetTimer();
              continue;
            }
            // Once all items are seen, the timers stop and the writer completes and the handler
            // detaches under the lock, all before the synchronised callback runs.
            _stopTimer();
            lock (_syncRoot)
              CompleteWriterAndUnsubscribe();
            Console.WriteLine(String.Format(Resources.String18, LayerSyncInfo.LayerNumber));

            _synchronised?.Invoke();
            return true;
          }

          Console.WriteLine(
                            String.Format(Resources.String19, LayerSyncInfo.LayerNumber, q.Key));
        }
        // Reached only if the channel ends before all items arrive, which yields false.
        _stopTimer();
        Console.WriteLine(String.Format(Resources.String20, LayerSyncInfo.LayerNumber));
      }
      catch (OperationCanceledException)
      {
        // Cancellation here comes from TimedOutHandler or Dispose. Either way the queue is closed
        // and false is returned.
        CompleteOnException();
      }
      catch (ChannelClosedException)
      {
        CompleteOnException();
      }

      return false;
    }

    private Dictionary<string, ILayerMemberInfo> ExpectedItems()
    {
      // Uses the probe targets when set, or else the layer's members. ToDictionary throws if two
      // entries produce the same key.
      return (ProbeTargets ?? (IEnumerable<ILayerMemberInfo>)LayerSyncInfo.Members).ToDictionary(i => _keyFormatter.Parse(i));
    }
    private void RequestValues()
    {
      if (ProbeTargets == null)
      {
        // Without probe targets, one layer fetch covers the channel, sent with DeviceChannelNo
        // plus one (for example, 0 becomes 1). With targets, each target is fetched separately on
        // this layer.
        FetchLayerCommand.Execute(LayerSyncInfo.DeviceChannelNo+1, LayerSyncInfo.LayerNumber);
      }
      else
        foreach (LayerProbeTarget i in ProbeTargets)
          _endpoint.FetchState(i.ObjectNumber, i.MethodNumber, i.MethodDataType, (ushort)LayerSyncInfo.LayerNumber);
    }

    private void CompleteOnException()
    {
      lock (_syncRoot)
      {
        CompleteWriterAndUnsubscribe();
      }

      Console.WriteLine(String.Format(Resources.String21, LayerSyncInfo.LayerNumber));
    }

    private void CompleteWriterAndUnsubscribe()
    {
      _garsanixMessages.Writer.TryComplete();
      UnsubscribeMessageRecv();
    }

    private void UnsubscribeMessageRecv()
    {
      _endpoint.ScalarMessageReceived -= Connection_ScalarMessageReceived;
    }

    /// <summary>
    /// Shared by the idle and hard-deadline timers. The cancellation check stops a later firing
    /// from repeating the stop, cancel and timedOut steps.
    /// </summary>
    private void TimedOutHandler(object stateInfo)
    {
      if (_cancelSource.IsCancellationRequested)
        return;

      _stopTimer();
      Console.WriteLine(String.Format(Resources.String22, LayerSyncInfo.LayerNumber));
      _cancelSource.Cancel();
      _timedOut?.Invoke();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        if (disposing)
        {
          // Detaches the handler, cancels the consumer and completes the queue first, so the
          // consumer stops reading before the timers and token source it uses are disposed.
          _endpoint.ScalarMessageReceived -= Connection_ScalarMessageReceived;

          try { _cancelSource?.Cancel(); } catch (ObjectDisposedException) { }

          _garsanixMessages?.Writer.TryComplete();
          _timeOutTimer?.Dispose();
          _hardDeadlineTimer?.Dispose();
          _cancelSource?.Dispose();
          _resetTimer = null;
          _stopTimer = null;
          _synchronised = null;
        }
        _isDisposed = true;
      }
    }
  }
}
