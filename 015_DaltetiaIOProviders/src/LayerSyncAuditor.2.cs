/*
 * Waits until every expected member of one layer has arrived as a scalar message from the
 * endpoint, with a timeout that restarts whenever a message for that layer is accepted. Execute or
 * Start builds a dictionary of expected keys, creates a disarmed timer and an unbounded channel,
 * subscribes to the endpoint event, then runs Consumer on the thread pool. The event handler,
 * under _syncRoot, filters by layer number, resets the timer and writes a keyed item into the
 * channel. Consumer sends the fetch command and then removes matching keys as items arrive until
 * none remain. If the timer fires first, its callback cancels the token, which ends the read loop
 * and makes Consumer return false.
 */
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// The timeout period extends when each garsanix message is received, rather than being fixed regardless of received messages.
    /// </summary>
    internal sealed class LayerSyncAuditor : ILayerSynchronisationAuditor, IDisposable
    {
        internal IGarsanixEndpoint _endpoint;
        internal ILayerSyncInfo LayerSyncInfo;

        private CancellationTokenSource _cancelSource;
        private SyncTrackingItemKeyFormatter _keyFormatter;
        private Channel<QueueItem> _garsanixMessages;
        private int _parsedCount;
        private Action _resetTimer;
        private Action _stopTimer;
        private Action _synchronised;
        private readonly object _syncRoot;
        private Action _timedOut;
        private long _timeoutPeriodMillisecs;
        private Timer _timeOutTimer;
        private Task<bool> _consumerTask;
        private bool _isDisposed = false;

        public LayerSyncAuditor()
        {
            _syncRoot = new object();
        }

        #region ILayerSynchronisationAuditor

        public List<IInboundScalarBinding> Bindings { get; internal set; }
        public IFetchInputChannelLayerValuesCommand FetchLayerCommand { get; internal set; }

        public async Task<bool> Execute(TimeSpan timeoutPeriod)
        {
            if(timeoutPeriod <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(timeoutPeriod));
            /// Configure actions for resetting and canceling timed out function.
            _keyFormatter = new SyncTrackingItemKeyFormatter();
            // Incoming messages are parsed by the same formatter instance, so their keys line up
            // with these. ToDictionary throws if two members parse to the same key.
            var expectedItems = LayerSyncInfo.Members.ToDictionary(i => _keyFormatter.Parse(i));
            _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;
            // The timer is created with an infinite due time, so it stays idle until _resetTimer
            // arms it.
            _timeOutTimer = new Timer(TimedOutHandler, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // These versions check reader completion first, so the timer is not rearmed or changed
            // once the channel has been closed and drained; Start's versions make no such check.
            _resetTimer = () => { if (!_garsanixMessages.Reader.Completion.IsCompleted) { _timeOutTimer.Change(_timeoutPeriodMillisecs, System.Threading.Timeout.Infinite); } };
            _stopTimer = () => { if (!_garsanixMessages.Reader.Completion.IsCompleted) { _timeOutTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite); } };

            _cancelSource = new CancellationTokenSource();

            _garsanixMessages = Channel.CreateUnbounded<QueueItem>();
            // The handler is attached before Consumer sends the fetch command, so replies to that
            // command have a subscriber when they come.
            _endpoint.ScalarMessageReceived += Connection_ScalarMessageReceived;

            bool result = await Task.Run<bool>(() => Consumer(expectedItems));

            return result;
        }

        public Task Start(TimeSpan timeoutPeriod, Action synchronised, Action timedOut)
        {
            if (timeoutPeriod <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(timeoutPeriod));
            _timedOut = timedOut ?? throw new ArgumentNullException(nameof(timedOut));
            _synchronised = synchronised ?? throw new ArgumentNullException(nameof(synchronised));
            /// Configure actions for resetting and canceling timed out function.
            _keyFormatter = new SyncTrackingItemKeyFormatter();
            var expectedItems = LayerSyncInfo.Members.ToDictionary(i => _keyFormatter.Parse(i));
            _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;
            _timeOutTimer = new Timer(TimedOutHandler, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _resetTimer = () => { _timeOutTimer.Change(_timeoutPeriodMillisecs, System.Threading.Timeout.Infinite); };
            _stopTimer = () => { _timeOutTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite); };

            _cancelSource = new CancellationTokenSource();

            _garsanixMessages = Channel.CreateUnbounded<QueueItem>();
            _endpoint.ScalarMessageReceived += Connection_ScalarMessageReceived;

            // The Task<bool> is returned typed as Task; callers of Start learn the outcome through
            // the synchronised and timedOut callbacks.
            return Task.Run<bool>(() => Consumer(expectedItems));
        }

        #endregion ILayerSynchronisationAuditor

        private void Connection_ScalarMessageReceived(object sender, GarsanixScalarMessageEventArgs e)
        {
            lock (_syncRoot)
            {
                // After completion or a timeout, late messages are dropped rather than written to
                // a closed channel.
                if (_garsanixMessages.Reader.Completion.IsCompleted || _cancelSource.IsCancellationRequested) return;
                if (e.LayerNumber != LayerSyncInfo.LayerNumber) return;

                // Any message for this layer restarts the timeout, even one whose key is not
                // expected. With a 5 s period, messages at 0 s, 4 s and 8 s keep the audit alive
                // until 13 s.
                _resetTimer();
                _parsedCount++;
                // Holding the lock makes the completion check and this write atomic with respect
                // to CompleteWriterAndUnsubscribe, which runs under the same lock.
                _garsanixMessages.Writer.TryWrite(new QueueItem { Key = _keyFormatter.Parse(e), Message = e });
            }
        }

        private async Task<bool> Consumer(Dictionary<string, ILayerMemberInfo> expectedItems)
        {
            Console.WriteLine(string.Format(Resources.String24, LayerSyncInfo.LayerNumber, LayerSyncInfo.DeviceChannelNo));
            try
            {
                // The channel number is sent as DeviceChannelNo + 1. The timer is armed only after
                // this command, so the period covers waiting for the first reply.
                FetchLayerCommand.Execute(LayerSyncInfo.DeviceChannelNo + 1, LayerSyncInfo.LayerNumber);
                _resetTimer();

                // Cancelling this token from TimedOutHandler throws OperationCanceledException
                // here, which is caught below.
                await foreach (QueueItem q in _garsanixMessages.Reader.ReadAllAsync(_cancelSource.Token))
                {
                    lock (_syncRoot) { if (_garsanixMessages.Reader.Completion.IsCompleted) { UnsubscribeMessageRecv(); break; } }

                    // Keys that are unknown, or already removed by an earlier duplicate, are only
                    // logged and do not change the outcome.
                    if (expectedItems.ContainsKey(q.Key))
                    {
                        Console.WriteLine(string.Format(Resources.String23, LayerSyncInfo.LayerNumber, q.Key, q.Message.Payload));

                        expectedItems.Remove(q.Key);
                        // With three expected keys, the first two removals restart the timer;
                        // after the third, the dictionary is empty and the else branch completes
                        // the audit.
                        if (expectedItems.Any())
                        { ///More messages need to be received.
                            _resetTimer();
                            continue;
                        }
                        else ///All garsanix messages to sync have been parsed: layer is synchronised!
                        {
                            _stopTimer();
                            // Once the writer is completed under the lock, the handler sees
                            // completion and writes nothing more.
                            lock (_syncRoot) { CompleteWriterAndUnsubscribe(); }
                            Console.WriteLine(string.Format(Properties.Resources.String18, LayerSyncInfo.LayerNumber));
                            _synchronised?.Invoke();
                            return true;
                        }
                    }
                    else Console.WriteLine(string.Format(Resources.String19, LayerSyncInfo.LayerNumber, q.Key));
                }
                // Reached only when the channel finishes without every expected key having been
                // removed.
                _stopTimer();
                Console.WriteLine(string.Format(Properties.Resources.String20, LayerSyncInfo.LayerNumber));
            }
            catch (OperationCanceledException)
            {
                CompleteOnException();
            }
            catch (ChannelClosedException)
            {
                CompleteOnException();
            }
            // False covers a timeout, cancellation and a closed channel.
            return false;
        }

        private void CompleteOnException()
        {
            lock (_syncRoot) { CompleteWriterAndUnsubscribe(); }
            Console.WriteLine(string.Format(Resources.String21, LayerSyncInfo.LayerNumber));
        }

        /// <summary>
        /// Callers hold _syncRoot while calling this, so completion and unsubscription happen as
        /// one step relative to the event handler.
        /// </summary>
        private void CompleteWriterAndUnsubscribe()
        {
            _garsanixMessages.Writer.Complete();
            UnsubscribeMessageRecv();
        }

        private void UnsubscribeMessageRecv() => _endpoint.ScalarMessageReceived -= Connection_ScalarMessageReceived;

        private void TimedOutHandler(object stateInfo)
        {
            // Once the token is cancelled, later timer callbacks return without logging or
            // invoking _timedOut again.
            if (_cancelSource.IsCancellationRequested) return; ///Timeout action has already been invoked
            else
            {
                _stopTimer();
                Console.WriteLine(string.Format(Resources.String22, LayerSyncInfo.LayerNumber));
                // Cancelling makes Consumer leave its read loop and return false, while _timedOut
                // runs here on the timer's thread.
                _cancelSource.Cancel();

                _timedOut?.Invoke();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _isDisposed flag makes repeated calls do nothing; the managed step detaches the
        /// handler, disposes the timer and token source, and drops the reset, stop and synchronised
        /// delegates.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _endpoint.ScalarMessageReceived -= Connection_ScalarMessageReceived;
                    _timeOutTimer?.Dispose();
                    _cancelSource?.Dispose();
                    _resetTimer = null;
                    _stopTimer = null;
                    _synchronised = null;
                }
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Each item carries the key already parsed by the handler, so Consumer looks it up without
        /// parsing the message again.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Key} {Message}")]
        private struct QueueItem
        {
            public string Key;
            public GarsanixScalarMessageEventArgs Message;
        }
    }
}
