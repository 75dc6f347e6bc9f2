/*
 * Tracks one synchronisation run against a Garsanix endpoint: given the object and method pairs
 * expected, it counts incoming scalar and blob messages until every pair has arrived or a quiet
 * period passes with no message. The endpoint event handlers turn each message into an
 * "object-method" key and push it, under _padLock, into an unbounded channel. A single consumer
 * task drains that channel, ticks off expected keys, raises ProgressChanged and finally
 * Synchronized. A one-shot timer is re-armed by every message; if it fires first, TimedOutHandler
 * cancels the consumer, waits for it and raises TimedOut with what was and was not received. Start
 * must be called before messages arrive, and Dispose unsubscribes and cancels.
 */
using Prism.Events;
using Daltetia.IO;
using Daltetia.IO.Providers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Serves one run at a time: Start replaces the channel, cancellation source, received map and
    /// endpoint fields, which the handlers, the consumer and the timer callback all share.
    /// </summary>
    internal sealed class SynchronisationAuditorProviderWithLocks : ISyncronisationAuditorProvider, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Filled by the consumer only when it finishes, so it holds the parsed items of the last
        /// run; Start resets it to empty.
        /// </summary>
        private Dictionary<string, SyncTrackingItem> _receivedLegalItems;
        private readonly SyncTrackingItemKeyFormatter _keyScalarFormatter;
        private readonly SyncTrackingItemKeyFormatter _keyBlobFormatter;
        private Timer _timeOutTimer;
        private CancellationTokenSource _cancelConsumer;
        /// <summary>
        /// Quiet period in milliseconds; every reset re-arms the timer for this long as a one-shot
        /// (period -1).
        /// </summary>
        private long _timeoutPeriodMillisecs;
        /// <summary>
        /// Guards each access to the channel reference and its writer completion, so the handlers
        /// never write to a channel that is being completed or replaced.
        /// </summary>
        private readonly object _padLock = new object();
        private readonly Action _resetTimer;
        private readonly Action _stopTimer;
        private DateTime _startedOn;
        private bool _isDisposed = false;
        private readonly List<UnrecognizedMessage> _unrecognizedMessages;
        /// <summary>
        /// Unbounded, so the endpoint handlers never block; the consumer task is its only reader.
        /// </summary>
        private Channel<QueueItem> _garsanixMessages;
        private Action _sendFetchLayerRequest;
        private IEnumerable<SyncTrackingItem> _itemsToTrack;
        private Task _consumerTask;
        /// <summary>
        /// Counts every message from the endpoint, whether matched, unrecognised or dropped after
        /// completion, and Start does not reset it.
        /// </summary>
        private int _parsedCount;
        private IGarsanixEndpoint _endPoint;

        public event EventHandler<TimeOutEventArgs> TimedOut;
        /// <summary>
        /// Runs on a timer thread once no message has arrived for the whole timeout period. It
        /// detaches from the endpoint first so no new messages queue, cancels the consumer and
        /// blocks until it ends; the wait matters because the consumer's last step stores the
        /// parsed items in _receivedLegalItems, which the Received and RepeatedItems lists below
        /// are built from.
        /// </summary>
        private void TimedOutHandler(object stateInfo)
        {
            _stopTimer();
            if (_endPoint != null)
            {
                _endPoint.BlobMessageReceived -= EndPoint_BlobMessageReceived;
                _endPoint.ScalarMessageReceived -= EndPoint_ScalarMessageReceived;
                _endPoint = null;
            }
            _cancelConsumer?.Cancel();
            _consumerTask?.Wait();
            // Expected lists the items as passed to Start, before grouping by key, so a pair given
            // twice appears twice here but only once in Received.
            var args = new TimeOutEventArgs
            {
                ParsedCount = _parsedCount,
                StartedOn = _startedOn,
                TimedOutOn = DateTime.Now,
                UnrecognizedMessages = _unrecognizedMessages,
                Expected = _itemsToTrack.ToList(),
                Received = _receivedLegalItems.Values.ToList(),
                RepeatedItems = _receivedLegalItems.Where(i => i.Value.ReceivedTimes.Count() > 1).Select(i => i.Value).ToList(),
            };
            // TimedOut has no default handler, so the null check is needed.
            TimedOut?.Invoke(this, args);
        }

        /// <summary>
        /// Single reader of the channel. expectedItems starts with one entry per key and loses each
        /// key on its first arrival; the loop ends when the channel is completed and drained, or
        /// when the token is cancelled by a timeout, Dispose or a fault.
        /// </summary>
        private async Task Consumer(Dictionary<string, SyncTrackingItem> expectedItems)
        {
            try
            {
                //Reset Timeout Periodon consumer task so that event timeouts doesnt start
                //if there is any Garsanix message coming from the lower part of the file auto before the sync event
                _resetTimer();
                var timeOut = DateTime.Now;
                int progressCounter = 0;
                // Start has already subscribed the handlers and created the channel before this
                // task runs, so replies to the request are queued rather than missed.
                _sendFetchLayerRequest();
                // Re-armed after the request so the full quiet period counts from the moment it
                // was sent.
                _timeOutTimer.Change(_timeoutPeriodMillisecs, -1);
                // Share of 100 per expected key: 4 keys give 25, so progress reads 25, 50, 75 and
                // 100 as keys arrive. Start rejects an empty item list, so the count is at least
                // 1.
                var onePercent = 100d / (expectedItems.Count);
                var parsedItems = new Dictionary<string, SyncTrackingItem>();
                // Guards against completing the writer twice, which would throw
                // InvalidOperationException.
                bool hasBeenCompleted = false;
                try
                {
                    await foreach (var garsanixQueueItem in _garsanixMessages.Reader.ReadAllAsync(_cancelConsumer.Token))
                    {
                        // Any message, recognised or not, counts as activity and pushes the
                        // timeout back.
                        _resetTimer();
                        timeOut = DateTime.Now;
                        // Messages still buffered after the last expected key arrived land here
                        // and are ignored.
                        if (!expectedItems.Any())
                        {
                            _stopTimer();
                            if (!hasBeenCompleted)
                            {
                                hasBeenCompleted = true;
                                lock (_padLock) { _garsanixMessages.Writer.Complete(); }
                            }
                        }
                        else if (parsedItems.ContainsKey(garsanixQueueItem.Key))
                        {
                            // A key already ticked off changes no counts: it is neither recorded
                            // again nor logged as unrecognised.
                            if (!expectedItems.Any())
                            {
                                _stopTimer();
                                if (!hasBeenCompleted)
                                {
                                    hasBeenCompleted = true;
                                    lock (_padLock) { _garsanixMessages.Writer.Complete(); }
                                }
                            }
                        }
                        else if (expectedItems.TryGetValue(garsanixQueueItem.Key, out var expected))
                        {
                            // Removing before the completion check lets the last expected key
                            // trigger completion in the same pass.
                            expectedItems.Remove(garsanixQueueItem.Key);
                            // The receive time is when the consumer read the message, not when the
                            // endpoint raised it.
                            expected.AddRecievedTime(timeOut.Ticks);
                            if (!parsedItems.ContainsKey(garsanixQueueItem.Key))
                            {
                                parsedItems.Add(garsanixQueueItem.Key, expected);
                            }
                            if (!expectedItems.Any())
                            {
                                _stopTimer();
                                if (!hasBeenCompleted)
                                {
                                    hasBeenCompleted = true;
                                    // Completing the writer under the lock makes the handlers drop
                                    // later messages, while ReadAllAsync still yields what was
                                    // already queued before ending the loop.
                                    lock (_padLock) { _garsanixMessages.Writer.Complete(); }
                                }
                            }
                            // With 4 keys and 3 parsed, 25 * 3 gives 75; the event fires only when
                            // this integer changes.
                            var progress = (int)(onePercent * parsedItems.Count);
                            if (progressCounter != progress)
                            {
                                ProgressChanged?.Invoke(this, new SyncProgressChangedEventArgs(progress));
                                progressCounter = progress;
                            }
                        }
                        else
                        {
                            // Keys matching no expected pair are kept with their read time for the
                            // timeout report.
                            _unrecognizedMessages.Add(new UnrecognizedMessage
                            {
                                Message = garsanixQueueItem.Message,
                                TimeIndex = timeOut.Ticks
                            });
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                    // Cancellation comes from the timeout or Dispose; detaching here also covers a
                    // cancel that did not come through TimedOutHandler.
                    _stopTimer();
                    if (_endPoint != null)
                    {
                        _endPoint.BlobMessageReceived -= EndPoint_BlobMessageReceived;
                        _endPoint.ScalarMessageReceived -= EndPoint_ScalarMessageReceived;
                        _endPoint = null;
                    }
                }
                _stopTimer();
                // Stored on both normal and cancelled exit so TimedOutHandler can read it after
                // its Wait.
                _receivedLegalItems = parsedItems;
                // Synchronized fires only if every expected key arrived; a cancelled run leaves
                // keys behind and raises nothing here.
                if (!expectedItems.Any())
                {
                    // CompletedOn is the read time of the last message the loop handled.
                    Synchronized?.Invoke(this, new SynchronizedEventArgs
                    {
                        ParsedCount = _parsedCount,
                        StartedOn = _startedOn,
                        CompletedOn = timeOut,
                        ReceivedCount = _receivedLegalItems.Count,
                        RepeatedItems = _receivedLegalItems.Where(i => i.Value.ReceivedTimes.Count() > 1).Select(i => i.Value).ToList()
                    });
                }
            }
            catch (Exception ex)
            {
                // Any other exception is published through the aggregator, if one was given, and
                // the run is torn down: the timer is stopped, the endpoint detached, the token
                // cancelled and the writer completed, each guarded so a second failure does not
                // escape the task.
                _eventAggregator?.GetEvent<Diagnostics.InsertExceptionEvent>()
                    .Publish(new Diagnostics.LogExceptionInfo
                    {
                        Title = "Synchronisation Consumer Faulted",
                        Details = "Unhandled exception in SynchronisationAuditorProviderWithLocks.Consumer",
                        Exception = ex
                    });
                try { _stopTimer(); } catch { }
                if (_endPoint != null)
                {
                    _endPoint.BlobMessageReceived -= EndPoint_BlobMessageReceived;
                    _endPoint.ScalarMessageReceived -= EndPoint_ScalarMessageReceived;
                    _endPoint = null;
                }
                try { _cancelConsumer?.Cancel(); } catch { }
                lock (_padLock)
                {
                    try { _garsanixMessages?.Writer.TryComplete(); } catch { }
                }
            }
        }

        /// <summary>
        /// The empty default handlers mean ProgressChanged and Synchronized are never null.
        /// </summary>
        public event EventHandler<SyncProgressChangedEventArgs> ProgressChanged = (a, b) => { };

        public event EventHandler<SynchronizedEventArgs> Synchronized = (a, b) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronisationAuditorProviderWithLocks"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        public SynchronisationAuditorProviderWithLocks(IEventAggregator eventAggregator = null)
        {
            _eventAggregator = eventAggregator;
            _unrecognizedMessages = new List<UnrecognizedMessage>();

            //Track via key as there are sometimes same method and Object number give different size of parameters, 
            //this needs in depth testing to be removed
            _keyBlobFormatter = new SyncTrackingItemKeyFormatter();
            _keyScalarFormatter = new SyncTrackingItemKeyFormatter();

            // Created disarmed (infinite due time) so it fires only after a run arms it.
            _timeOutTimer = new Timer(TimedOutHandler, null, Timeout.Infinite, Timeout.Infinite);

            // One-shot re-arm for the current period; the null check covers calls after Dispose
            // has cleared the timer.
            _resetTimer = () =>
            {
                _timeOutTimer?.Change(_timeoutPeriodMillisecs, -1);
            };
            _stopTimer = () =>
            {
                _timeOutTimer?.Change(-1, -1);
            };
        }

        /// <summary>
        /// Validates input, resets per-run state, subscribes to the endpoint and starts the
        /// consumer on the thread pool. A null or empty item list is rejected with
        /// ArgumentNullException, and a zero or negative timeout with ArgumentOutOfRangeException.
        /// </summary>
        public void Start(IGarsanixEndpoint connection, IEnumerable<SyncTrackingItem> items, TimeSpan timeoutPeriod, Action SendFetchLayerRequest)
        {
            if (SendFetchLayerRequest == null) { throw new ArgumentNullException(nameof(SendFetchLayerRequest)); }
            if (items == null) { throw new ArgumentNullException(nameof(items)); }
            var tItems = items.ToList();
            if (!tItems.Any()) { throw new ArgumentNullException(nameof(items)); }
            if (timeoutPeriod <= TimeSpan.Zero) { throw new ArgumentOutOfRangeException(nameof(timeoutPeriod)); }
            _cancelConsumer = new CancellationTokenSource();
            _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;
            _receivedLegalItems = new Dictionary<string, SyncTrackingItem>();
            _startedOn = DateTime.Now;
            lock (_padLock)
            {
                // A fresh channel per run, swapped under the same lock the handlers use.
                _garsanixMessages = Channel.CreateUnbounded<QueueItem>();
            }
            _endPoint = connection;
            _sendFetchLayerRequest = SendFetchLayerRequest;
            // Kept as given for the Expected list of TimedOut.
            _itemsToTrack = items;
            // Its keys match those of the handlers' formatters because every formatter uses the
            // same fixed pattern.
            var keyFormatter = new SyncTrackingItemKeyFormatter();
            _endPoint.BlobMessageReceived += EndPoint_BlobMessageReceived;
            _endPoint.ScalarMessageReceived += EndPoint_ScalarMessageReceived;
            // The dictionary is built inside the task. Items sharing an object and method pair
            // are tracked once, under their shared key.
            _consumerTask = Task.Run(() => Consumer(items.GroupBy(i => keyFormatter.Parse(i)).ToDictionary(g => g.Key, g => g.First())));
        }

        /// <summary>
        /// Scalar message has been received from the device
        /// </summary>
        private void EndPoint_ScalarMessageReceived(object sender, Data.GarsanixScalarMessageEventArgs e)
        {
            // Incremented outside the lock and before any completion check.
            _parsedCount++;
            lock (_padLock)
            {
                // After the run has finished and the channel has drained, messages are dropped
                // here; while items are still buffered after completion, TryWrite itself returns
                // false.
                if (_garsanixMessages.Reader.Completion.IsCompleted)
                {
                    return;
                }
                // The key is objectNumber-methodNumber: object 12, method 3 gives 12-3.
                _garsanixMessages.Writer.TryWrite(new QueueItem { Key = _keyScalarFormatter.Parse(e), Message = e });
            }
        }

        /// <summary>
        /// Blob message has been received from the device
        /// </summary>
        private void EndPoint_BlobMessageReceived(object sender, Data.GarsanixBinaryMessageEventArgs e)
        {
            _parsedCount++;
            lock (_padLock)
            {
                if (_garsanixMessages.Reader.Completion.IsCompleted)
                {
                    return;
                }
                // Same path as scalar messages, using the blob formatter.
                _garsanixMessages.Writer.TryWrite(new QueueItem { Key = _keyBlobFormatter.Parse(e), Message = e });
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Detaches before cancelling so no handler writes to the channel after it is
                    // cleared.
                    if (_endPoint != null)
                    {
                        _endPoint.BlobMessageReceived -= EndPoint_BlobMessageReceived;
                        _endPoint.ScalarMessageReceived -= EndPoint_ScalarMessageReceived;
                        _endPoint = null;
                    }
                    if (_garsanixMessages != null)
                    {
                        // Cancelling ends the consumer's read loop; Dispose does not wait for the
                        // task to finish.
                        if (!_cancelConsumer.IsCancellationRequested)
                        {
                            _cancelConsumer.Cancel();
                        }

                        lock (_padLock)
                        {
                            _garsanixMessages = null;
                        }
                    }
                    lock (_padLock)
                    {
                        _garsanixMessages = null;
                    }
                    _timeOutTimer?.Dispose();
                    _timeOutTimer = null;
                    _cancelConsumer?.Dispose();
                }
                _isDisposed = true;
            }
        }
        /// <summary>
        /// Channel entry pairing the computed key with the raw message, which is kept for the
        /// unrecognised list.
        /// </summary>
        [DebuggerDisplay("{Key} {Message}")]
        private struct QueueItem
        {
            public string Key;
            public EventArgs Message;
        }

        #region IDisposable implementation

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="SynchronisationAuditorProviderWithLocks"/> and,
        /// optionally, releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Payload of Synchronized: ReceivedCount is the number of distinct keys received, while
    /// ParsedCount is every message counted since construction.
    /// </summary>
    [DebuggerDisplay("Expected Received: {ReceivedCount} item(s), Parsed: {ParsedCount} item(s)")]
    public sealed class SynchronizedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the parsed number of events.
        /// </summary>
        /// <value>
        /// The parsed number of events.
        /// </value>
        public int ParsedCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating when the events started being processed.
        /// </summary>
        public DateTime StartedOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating when events where completed.
        /// </summary>
        public DateTime CompletedOn { get; set; }
        /// <summary>
        /// Gets the number of received events.
        /// </summary>
        public int ReceivedCount { get; internal set; }
        /// <summary>
        /// Items whose ReceivedTimes holds more than one tick.
        /// </summary>
        internal List<SyncTrackingItem> RepeatedItems { get; set; }
    }
    /// <summary>
    /// One expected object and method pair plus the times it was received; equality and hashing use
    /// only the two numbers.
    /// </summary>
    [DebuggerDisplay("Object: {_objectNumber}, MethodNumber: {_methodNumber}")]
    internal sealed class SyncTrackingItem
    {
        private readonly uint _objectNumber;
        public uint ObjectNumber => _objectNumber;
        private readonly uint _methodNumber;
        public uint MethodNumber => _methodNumber;
        private List<long> _receivedTimes;
        /// <summary>
        /// Returns a fresh empty list before the first receive, so callers never get null.
        /// </summary>
        public IEnumerable<long> ReceivedTimes => _receivedTimes ?? new List<long>();
        public void AddRecievedTime(long tick)
        {
            if (_receivedTimes == null) { _receivedTimes = new List<long>(); }
            _receivedTimes.Add(tick);
        }
        public SyncTrackingItem(uint objectNumber, uint methodNumber)
        {
            _objectNumber = objectNumber;
            _methodNumber = methodNumber;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (GetType() != obj.GetType()) { return false; }
            var other = (SyncTrackingItem)obj;
            return ObjectNumber == other.ObjectNumber && MethodNumber == other.MethodNumber;
        }
        /// <summary>
        /// For object 2 and method 5: 13 * 7 + 5 = 96, then 96 * 7 + 2 = 674, since a uint's hash
        /// is its value as an int.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = (hash * 7) + MethodNumber.GetHashCode();
            hash = (hash * 7) + ObjectNumber.GetHashCode();
            return hash;
        }
    }
    /// <summary>
    /// Builds the shared string key from object and method numbers for each source type; it holds
    /// no state besides a fixed delegate, so any instance yields the same key for the same pair.
    /// </summary>
    internal sealed class SyncTrackingItemKeyFormatter
    {
        private readonly Func<uint, uint, string> _formatter = (uint objectNumber, uint methodNumber) => $"{objectNumber}-{methodNumber}";
        public string Parse(uint objectNumber, uint methodNumber)
        {
            return _formatter(objectNumber, methodNumber);
        }
        public string Parse(Data.GarsanixBinaryMessageEventArgs item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }
        public string Parse(Data.GarsanixScalarMessageEventArgs item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }

        internal string Parse(SyncTrackingItem item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }
        internal string Parse(Data.ILayerMemberInfo item)
        {
            return _formatter(item.ObjectNumber, item.MethodNumber);
        }
    }
    /// <summary>
    /// Payload of TimedOut, built by TimedOutHandler from the state at the moment of timeout.
    /// </summary>
    public sealed class TimeOutEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the parsed number of events.
        /// </summary>
        /// <value>
        /// The parsed number of events.
        /// </value>
        public int ParsedCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating when the events started being processed.
        /// </summary>
        public DateTime StartedOn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating when events was timed out.
        /// </summary>
        public DateTime TimedOutOn { get; set; }
        /// <summary>
        /// Gets or sets a list of unrecognized messages.
        /// </summary>
        public List<UnrecognizedMessage> UnrecognizedMessages { get; internal set; }
        /// <summary>
        /// Expected, Received and RepeatedItems are internal, so only this assembly can compare
        /// what was asked for with what arrived.
        /// </summary>
        internal List<SyncTrackingItem> Expected { get; set; }
        internal List<SyncTrackingItem> Received { get; set; }
        internal List<SyncTrackingItem> RepeatedItems { get; set; }
    }
    /// <summary>
    /// XML report shape: each missing and unrecognised entry is written as its own element under
    /// the given name.
    /// </summary>
    [Serializable]
    public sealed class TimeOutReport
    {
        public Dbug.DebugDeviceInfo Info;
        [System.Xml.Serialization.XmlElement(ElementName = "missing")]
        public List<Dbug.ObjectMethodDebugInfo> MissingSyncItems;
        [System.Xml.Serialization.XmlElement(ElementName = "unrecognised")]
        public List<UnrecognizedMessage> UnrecognisedItems;
    }
    /// <summary>
    /// A message whose key matched no expected pair; TimeIndex holds the DateTime ticks of when the
    /// consumer read it.
    /// </summary>
    public sealed class UnrecognizedMessage
    {
        /// <summary>
        /// Gets or sets the timestamp of the message.
        /// </summary>
        /// <value>
        /// The time index in ticks.
        /// </value>
        /// <remarks>
        /// This can be used for reconstructing the original sequence, if other properties are undefined.
        /// </remarks>
        public long TimeIndex { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public EventArgs Message { get; set; }
    }
}
