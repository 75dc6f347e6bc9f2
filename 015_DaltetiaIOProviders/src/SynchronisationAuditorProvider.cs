#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Security;
using Daltetia.Session;
using Daltetia.Xml;


#endregion

namespace Daltetia.IO.Providers
{
    /* Operation
     * On Start
     *  Subscribe messagerecv event on endpoint
     *  Check time at Start
     *  Post each item to a channel queue
     * Consumer(reader)
     *  Messages from channel are dequeued
     *  reset timeout timer on every dequeue
     *  dequeue until all expected items have been received
     * On timout
     *  stop the timer
     *  Report the received items and the unrecognized messages
     */
    //-----------------------------------------------------------------------------
    /// <summary>
    /// Provides behavior for file transfer meta data
    /// </summary>
    sealed internal class SynchronisationAuditorProvider : ISyncronisationAuditorProvider, IDisposable
    {
        // This dictionary stores the items that were received
        private Dictionary<string, SyncTrackingItem> _receivedLegalItems;
		private readonly SyncTrackingItemKeyFormatter _keyScalarFormatter;
		private readonly SyncTrackingItemKeyFormatter _keyBlobFormatter;

        /// <summary>
        /// Timer to measure and respond to receive timeout
        /// </summary>
        private Timer _timeOutTimer;
        private CancellationTokenSource _cancelConsumer;
        private long _timeoutPeriodMillisecs;
        private Action _resetTimer;
        private Action _stopTimer;
        private readonly InsertInfoEvent _infoEvent;
        private readonly object _cancelConsumerLock = new object();
        private DateTime _startedOn;
        private int _isDisposed; 
        private readonly object _endPointPadLock;
        private readonly List<UnrecognizedMessage> _unrecognizedMessages;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Private message type for representing items placed in the channel
        /// </summary>
        [DebuggerDisplay("{Key} {Message}")]
        private struct QueueItem
        {
            public string Key;
            public EventArgs Message;
        }
        private Channel<QueueItem> _garsanixMessages;
        private Action _sendFetchLayerRequest;
        private IEnumerable<SyncTrackingItem> _itemsToTrack;
        private Dictionary<string, SyncTrackingItem> _expectedItems;
        private Task _consumerTask;
        private int _parsedCount;
        private IGarsanixEndpoint _endPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronisationAuditorProvider"/> class.
        /// </summary>
        public SynchronisationAuditorProvider ()
	 {
        _endPointPadLock=new object();
        _unrecognizedMessages = new List<UnrecognizedMessage>();
        _keyBlobFormatter = new SyncTrackingItemKeyFormatter();
        _keyScalarFormatter = new SyncTrackingItemKeyFormatter();
        // The timer is created disarmed. Consumer arms it after sending the fetch request.
        _timeOutTimer = new Timer ( TimedOutHandler, null, Timeout.Infinite, Timeout.Infinite );
        var createdOn = DateTime.Now;
        _resetTimer = () =>
         {
          _timeOutTimer?.Change(_timeoutPeriodMillisecs, Timeout.Infinite);
         };

        _stopTimer = () =>
         {
          var elapsed = DateTime.Now - createdOn;
          // stop the timeout timer
          _timeOutTimer?.Change(Timeout.Infinite, Timeout.Infinite);
          // Stopping also cancels the consumer, so the timer and consumer always stop together.
          CancelConsumer();
         };
	}

 
        /// <summary>
        /// Responds to a signal sent by the timeout timer
        /// </summary>
        /// <param name="stateInfo"></param>
        private void TimedOutHandler(Object stateInfo)
       {
          // An exception escaping a timer callback on a thread-pool thread would end the process,
          // so it is written to the console instead.
          try
           {
            RaiseTimedOut ();
           }
         catch ( Exception e )
          {
           Console.WriteLine(string.Format("SynchronisationAuditorProvider.TimedOutHandler failed: {0}",e));
          }
       }

        /// <summary>
        /// Occurs when a timeout has been encountered
        /// </summary>
        public event EventHandler<TimeOutEventArgs> TimedOut;

        /// <summary>
        /// Occurs when progress is made
        /// </summary>
        public event EventHandler<SyncProgressChangedEventArgs> ProgressChanged =
          ( a, b ) =>
        {
        };

        /// <summary>
        /// Occurs when the syncronisation is completed
        /// </summary>
        public event EventHandler<SynchronizedEventArgs> Synchronized =
          ( a, b ) =>
        {
        };

        private void RaiseTimedOut ()
       {
       // A disposed instance raises nothing.
       if (System.Threading.Volatile.Read(ref _isDisposed) != 0) return;

        _stopTimer?.Invoke ();
        // Monitor locks are re-entrant, so the same lock taken again inside
        // UnsubscribeMessageRecvHandlers does not block.
        lock ( _endPointPadLock ) 
         { 
          UnsubscribeMessageRecvHandlers ();
         } 
        CancelConsumer ();
        // Waiting here lets the consumer finish and assign _receivedLegalItems, so Received and
        // RepeatedItems below come from the consumer's dictionary rather than the empty one made
        // in Start. It blocks this timer thread until the consumer task ends.
        _consumerTask?.Wait ();

        var e = new TimeOutEventArgs ()
         {
          ParsedCount = _parsedCount,
          StartedOn = _startedOn,
          TimedOutOn = DateTime.Now,
          UnrecognizedMessages = _unrecognizedMessages,
          Expected = _itemsToTrack.ToList (),
          Received = _receivedLegalItems.Values.ToList (),
          RepeatedItems = ( from i in _receivedLegalItems where i.Value.ReceivedTimes.Count () > 1 select i.Value ).ToList ()
         };

        TimedOut?.Invoke ( this, e );
       }

        private void UnsubscribeMessageRecvHandlers ()
       {
        lock ( _endPointPadLock )
         {
          if ( _endPoint != null )
           {
            _endPoint.BlobMessageReceived -= EndPoint_BlobMessageReceived;
            _endPoint.ScalarMessageReceived -= EndPoint_ScalarMessageReceived;
            _endPoint = null;
           }
         }
       }

        private async Task Consumer ( ChannelReader<QueueItem> reader, CancellationToken cancelToken )
       {
         Console.WriteLine (string.Format ("SynchronisationAuditorProvider.Consumer started {0}",DateTime.UtcNow));
        var prevPc = 0;
        var t = DateTime.Now;
        // Send the FDL request that will start the send off
        // from the c program, routing to the garsanix as necessary
        // A request that throws is written to the console, as in TimedOutHandler; the timer below
        // is still armed, so the run ends in TimedOut, as for a device that never answers.
        try
         {
          _sendFetchLayerRequest.Invoke ();
         }
       catch ( Exception e )
         {
          Console.WriteLine ( string.Format ( "SynchronisationAuditorProvider.Consumer fetch request failed: {0}", e ) );
         }
        // If every item was excluded, this is 100.0 / 0, which gives infinity rather than an
        // exception. The first dequeue then exits at the empty check before any percentage is
        // computed.
        var pcFactor = 100.0 / _expectedItems.Count;
        var recvLegalItems = new Dictionary<string, SyncTrackingItem> ();
        // Consumer can be stopped by calling the Channel.Writer.Complete() method
        //   - it tells Reader.WaitToReadAsync() to return false

        try
         {
          // This call starts the timout timer
          _timeOutTimer?.Change ( _timeoutPeriodMillisecs, Timeout.Infinite );
          await foreach ( var q in reader.ReadAllAsync ( cancelToken ) )
           {
            // The timer is one-shot and is re-armed on every dequeue, so the timeout measures
            // silence between messages, not the length of the whole run.
            _resetTimer?.Invoke ();
            t = DateTime.Now;
            // Exit if no items are expected any more
            if ( !_expectedItems.Any() )
             {
              StopHandlersAndComplete ();
              break;
             }

            // A key already received is dropped here, so it gets no second timestamp and is not
            // reported as unrecognised.
            if ( recvLegalItems.ContainsKey ( q.Key ) )
             {
              // message with this key has been received before
              if ( !_expectedItems.Any () )
               {
                // Consumer can be stopped by calling the Channel.Writer.Complete() on _garsanixMessages 
                StopHandlersAndComplete ();
                break;
               }
              else
               {
                continue;
               }
             }

            SyncTrackingItem legalItem = null;

            // Check the message is expected
            if ( _expectedItems.TryGetValue ( q.Key, out legalItem ) )
             {
              _expectedItems.Remove(q.Key);
              // Add timestamp
              legalItem.AddRecievedTime ( t.Ticks );
              if(!recvLegalItems.ContainsKey(q.Key))
               {
                 recvLegalItems.Add(q.Key,legalItem);
               }
              // When there are none left bug out
              if ( !_expectedItems.Any())
               {
                // Consumer can be stopped by calling the Channel.Writer.Complete() on _garsanixMessages 
                StopHandlersAndComplete ();
               }
              
              // With 8 expected items the factor is 12.5, so 3 received gives (int)37.5 = 37. With
              // 300 items, one receipt gives 0, and no event is raised until the whole percent
              // changes.
              var pc = (int)(pcFactor * recvLegalItems.Count);
              if ( prevPc != pc )
               {
                ProgressChanged?.Invoke ( this, new SyncProgressChangedEventArgs ( pc ) );
                prevPc = pc;
               }
             }
            else
             {
              // Message was processed unexpectadly
              _unrecognizedMessages.Add (
              new UnrecognizedMessage ()
               {
                Message = q.Message,
                TimeIndex = t.Ticks
               }
              );
             }
           }
         }
       catch ( OperationCanceledException )
         {
          // StopHandlers may already have run. Its steps do nothing on a second call because the
          // token source and endpoint are already null.
          StopHandlers ();
         }
       catch ( ChannelClosedException )
         {
          StopHandlers ();
         }
       catch ( ObjectDisposedException )
         {
          // The token source can be disposed by CancelConsumer while a read is pending, so this
          // ends the loop the same way as cancellation.
          StopHandlers ();
         }
        Console.WriteLine ( string.Format ( "SynchronisationAuditorProvider.Consumer completed {0}", DateTime.UtcNow ) );
        _stopTimer?.Invoke ();
        _receivedLegalItems = recvLegalItems;
        // Synchronized is raised only when nothing is still expected. A run cut short by timeout
        // reports through TimedOut instead.
        if(!_expectedItems.Any())
        {
         Synchronized?.Invoke ( this, new SynchronizedEventArgs
          {
           ParsedCount = _parsedCount,
           StartedOn = _startedOn,
           CompletedOn = t,
           ReceivedCount = _receivedLegalItems.Count,
           RepeatedItems = ( from i in _receivedLegalItems where i.Value.ReceivedTimes.Count () > 1 select i.Value ).ToList ()
          }
         );
        }
       }

        private void StopHandlersAndComplete ()
       {
        StopHandlers ();
        CompleteRecv ();
       }

        private void StopHandlers ()
       {
        _stopTimer?.Invoke ();

        UnsubscribeMessageRecvHandlers ();
       }

        private void CompleteRecv ()
       {
        // Consumer can be stopped by calling the Channel.Writer.Complete() method
        //   - it tells Reader.WaitToReadAsync() to return false
        _garsanixMessages?.Writer?.TryComplete ( );
       }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <exception cref="ArgumentNullException">sendFetchLayerRequest or items is null, or items is empty</exception>
        /// <exception cref="ArgumentOutOfRangeException">timeoutPeriod is not positive</exception>
        public void Start (IGarsanixEndpoint endpoint, IEnumerable<SyncTrackingItem> items, TimeSpan timeoutPeriod, Action sendFetchLayerRequest )
       {
        if ( sendFetchLayerRequest == null )
         {
          throw new ArgumentNullException ( "sendFetchLayerRequest" );
         }
        if ( items == null )
         {
          throw new ArgumentNullException ( "items" );
         }
        // An empty list is rejected with ArgumentNullException, as the doc comment states.
        var l = items.ToList ();
        if ( !l.Any () )
         {
          throw new ArgumentNullException ( "items" );
         }
        if ( timeoutPeriod <= TimeSpan.Zero )
         {
          throw new ArgumentOutOfRangeException ( "timeoutPeriod" );
         }

        _cancelConsumer = new CancellationTokenSource ();
        // The cast truncates, so a period under 1 ms passes the check above, becomes 0 and fires
        // at once. Above 4294967294 ms, Timer.Change throws.
        _timeoutPeriodMillisecs = (long)timeoutPeriod.TotalMilliseconds;
        _receivedLegalItems = new Dictionary<string, SyncTrackingItem> ();
        _startedOn = DateTime.Now;
        // Because the channel is unbounded, TryWrite fails only after the writer has completed.
        _garsanixMessages = Channel.CreateUnbounded<QueueItem> (
         new UnboundedChannelOptions
          {
           // There are two endpoints sending messages to this object
           // SingleWriter = false because multiple threads publishing messages to this object,
           SingleWriter = false,
           // For maximum performance, you should only enable the SingleReader setting 
           // when no more than one thread will ever call TryRead/WaitToReadAsync 
           SingleReader = true
          }
         );
        _endPoint = endpoint;

        _sendFetchLayerRequest = sendFetchLayerRequest;
        // Subscribed to the endpoints
        // This will start messages thru the process
        _itemsToTrack = items;
		// Only the scalar messages since there definitely will be an endpoint with the file description
		var keyFormatter = new SyncTrackingItemKeyFormatter();
		// The connection cast is used only for this log line.
		if ( endpoint is IConnection ep)
		{
			Console.WriteLine( string.Format( "SynchronisationAuditorProvider.Start {0:x} {1}  {2}", ep.DeviceInfo.DeviceHandle, _timeoutPeriodMillisecs,DateTime.UtcNow) );
		}
		// ToDictionary throws ArgumentException if two items parse to the same key. items is
		// enumerated again here and in RaiseTimedOut, so a lazy sequence must yield the same items
		// each time.
		_expectedItems = items.ToDictionary(i=> keyFormatter.Parse(i));
		var toExclude= from a in _expectedItems
                             where a.Value.MethodNumber == 5  // scalar ascii
                              && a.Value.ObjectNumber >= 380 && a.Value.ObjectNumber <= 429 // that are blobs
                             select a;  
		// Except compares whole key/value pairs, so it removes exactly the entries selected above.
		// For example, method 5 with object 380 or 429 is dropped and object 430 is kept. A
		// dropped item never counts toward completion, and if it arrives it is reported as
		// unrecognised.
		_expectedItems =_expectedItems.Except(toExclude).ToDictionary(a=> a.Key, a=> a.Value);

		var reader = _garsanixMessages.Reader;
        var cancelToken = _cancelConsumer.Token;
        // Subscribed before the consumer sends the fetch request, so a device that answers at
        // once is heard. The channel already exists, so messages posted before the consumer
        // starts reading are buffered, not lost.
        _endPoint.BlobMessageReceived += EndPoint_BlobMessageReceived;
        _endPoint.ScalarMessageReceived += EndPoint_ScalarMessageReceived;
        _consumerTask = Task.Run ( () => Consumer ( reader, cancelToken ) );
        }

        private void EndPoint_ScalarMessageReceived ( object sender, GarsanixScalarMessageEventArgs e )
       {
        try
         {
          _parsedCount++;
          // The check returns once the channel has completed, or once Dispose has nulled it.
          // _parsedCount still counts these dropped messages.
          if ( _garsanixMessages?.Reader?.Completion?.IsCompleted ?? true ) return;
          string key = _keyBlobFormatter.Parse (e);

          // unbounded chanel so always true
          _garsanixMessages?.Writer.TryWrite(
              new QueueItem
               {
                Key = key,
                Message = e
               }
             );
         }
       catch ( OperationCanceledException )
         {
         }
       catch ( ObjectDisposedException )
         {
         }
       catch ( InvalidOperationException )
         {
         }
       catch ( Exception ex )
         {
          // Other failures are wrapped and rethrown to whatever raised the endpoint event.
          throw new SynchronizationBlockingCollectionInvalidOperationException ( ex );
         }
       }

        private void EndPoint_BlobMessageReceived ( object sender, GarsanixBinaryMessageEventArgs e )
       {
        try
         {
          _parsedCount++;
          if ( _garsanixMessages?.Reader?.Completion?.IsCompleted??true ) return;
          string key = _keyBlobFormatter.Parse (e);

          // unbounded chanel so always true
          _garsanixMessages?.Writer.TryWrite(
              new QueueItem
               {
                Key = key,
                Message = e
               }
             );
         }
       catch ( OperationCanceledException )
         {
         }
       catch ( ObjectDisposedException )
         {
         }
       catch ( InvalidOperationException )
         {
         }
       catch ( Exception ex )
         {
          throw new SynchronizationBlockingCollectionInvalidOperationException ( ex );
         }
       }

        private void Dispose ( bool disposing )
       {
        // Interlocked makes the body run once, even if Dispose and the finalizer race.
        if (Interlocked.Exchange(ref _isDisposed, 1) != 0) return;

        UnsubscribeMessageRecvHandlers();

        if ( _garsanixMessages != null)
         {
          CancelConsumer ();
          _resetTimer = null;
          _stopTimer = null;
          // With the channel nulled, both receive handlers drop incoming messages through their ??
          // true check.
          _garsanixMessages = null;
         }

              // The timer is disposed only on the explicit Dispose path, never from the finaliser.
              if ( disposing )
           {
             _garsanixMessages = null;
            var tm = _timeOutTimer;
            _timeOutTimer = null;
            tm?.Dispose ();

            CancelConsumer ();
           }
       }

        private void CancelConsumer ()
       {
        lock ( _cancelConsumerLock )
         {
          // Returning on null makes repeated calls, from the timer, the consumer and Dispose, do
          // nothing. The lock serialises them.
          if ( _cancelConsumer == null ) return;
          if ( !_cancelConsumer.IsCancellationRequested )
           {
            _cancelConsumer.Cancel ();
           }
          _cancelConsumer.Dispose ();
          // Null so that the TryWrite and the TryComplete dont bother with BC methods that wont make sense at this pojnt
          _cancelConsumer = null;
         }
       }

        /// <summary>
        /// Finalizes an instance of the <see cref="SynchronisationAuditorProvider"/> class.
        /// </summary>
        ~SynchronisationAuditorProvider () 
	 {
         Dispose (false);
     }

     /// <summary>
     /// Releases unmanaged and - optionally - managed resources.
     /// </summary>
     public void Dispose () 
     {
      // Dispose of unmanaged resources.
      Dispose (true);
      // Suppress finalization.
      GC.SuppressFinalize (this);
     }

    }
}
