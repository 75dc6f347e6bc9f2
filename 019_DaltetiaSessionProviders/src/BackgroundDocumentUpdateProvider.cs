using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Daltetia.Session.Providers
{
    /// <summary>
    /// NonShared means each importer gets its own queue, timer and retry count, so two documents
    /// never share a debounce.
    /// </summary>
    [Export(typeof(BackgroundDocumentUpdateProvider<,>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class BackgroundDocumentUpdateProvider<TChange, TMasterDoc> : IDisposable // this class is not intended to be thread-safe
    {
        readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Initialise the provider for a new document session.
        /// </summary>
        /// <param name="fetchDocument">Factory for the session document.</param>
        /// <param name="updateDocument">Callback that applies pending changes to the document.</param>
        /// <param name="commitDelayMs">Debounce window before auto-commit (default 700 ms).</param>
        public void Init(Func<TMasterDoc> fetchDocument, Action<List<TChange>, TMasterDoc> updateDocument, int commitDelayMs = 700)
        {
            // Until Init runs, both callbacks are null and a commit returns without taking any
            // queued change.
            _updateDocument = updateDocument;
            _fetchDocument = fetchDocument;
            _commitDelayMs = commitDelayMs;
        }

        /// <summary>
        /// Queue a change for batched commit on the background timer.
        /// Uses BlockingCollection internally.
        /// </summary>
        /// <param name="delta">The change descriptor to queue.</param>
        public void Add(TChange delta)
        {
            if (_isDisposed) return;
            _changes.Add(delta);
            // Each Add pushes the timer out again, so a burst of changes commits once,
            // commitDelayMs after the last Add (700 ms by default).
            _commitChangesTimer.Change(_commitDelayMs, Timeout.Infinite);
        }

        // Whether any changes are still pending in the BlockingCollection.
        internal bool HasPending { get => !_isDisposed && _changes.Count > 0; }

        readonly BlockingCollection<TChange> _changes;
        readonly Timer _commitChangesTimer; // has own retry logic, so let commit fail and move on...
        volatile bool _isDisposed;
        readonly object _commitLock = new object();
        Action<List<TChange>, TMasterDoc> _updateDocument;
        Func<TMasterDoc> _fetchDocument;
        int _consecutiveRetryCount;
        int _commitDelayMs = 700;
        const int MaxConsecutiveRetries = 3;
        const int RetryDelayMs = 1000;

        [ImportingConstructor]
        public BackgroundDocumentUpdateProvider(IEventAggregator eventAggregator)
        {
            _changes = new BlockingCollection<TChange>();
            _eventAggregator = eventAggregator;
            // The timer starts stopped and is only ever armed one-shot (period Infinite), by Add,
            // a retry or WaitForPendingCommit.
            _commitChangesTimer = new Timer(CommitChanges, null, Timeout.Infinite, Timeout.Infinite);
        }

        void CommitChanges(object state)
        {
            if (_isDisposed)
                return;

            // Commit() can run this on the caller's thread while the timer runs it too, so the
            // lock keeps the two from draining the queue at once.
            if (!Monitor.TryEnter(_commitLock, TimeSpan.FromSeconds(5)))
            {
                // Another commit still holds the lock — reschedule and yield
                if (!_isDisposed)
                    _commitChangesTimer.Change(RetryDelayMs, Timeout.Infinite);
                return;
            }

            // Declared outside the try so the catch can requeue whatever was already taken from
            // the queue.
            var items = new List<TChange>();
            try
            {
                // Checked again under the lock because Dispose may have finished while this call
                // waited.
                if (_isDisposed)
                    return;

                FetchAndApplyChanges(items);
            }
            catch (Exception ex)
            {
                HandleCommitFailure(items, ex);
            }
            finally
            {
                Monitor.Exit(_commitLock);
            }
        }

        void FetchAndApplyChanges(List<TChange> items)
        {
            var fetchDoc = _fetchDocument;
            var doUpdate = _updateDocument;
            if (fetchDoc == null || doUpdate == null)
                return;

            var document = fetchDoc();
            if (document == null)
            {
                HandleNullDocument();
                return;
            }

            // Drains everything queued so far; anything added after this loop waits for the next
            // timer slice.
            while (_changes.TryTake(out var change))
            {
                items.Add(change);
            }

            if (items.Any())
            {
                doUpdate(items, document);
                // Only a successful update with at least one change resets the retry count.
                _consecutiveRetryCount = 0;
            }
        }

        void HandleNullDocument()
        {
            // A null document counts as a failed attempt. After 3 in a row the count resets,
            // nothing is rescheduled, and the queue stays as it is until the next Add or Commit.
            _consecutiveRetryCount++;
            if (_consecutiveRetryCount >= MaxConsecutiveRetries)
            {
                Debug.WriteLine($"BackgroundDocumentUpdateProvider: Max retries ({MaxConsecutiveRetries}) reached, " +
                    $"abandoning {_changes.Count} pending changes");
                _consecutiveRetryCount = 0;
            }
            else if (!_isDisposed && _changes.Count > 0)
            {
                _commitChangesTimer.Change(RetryDelayMs, Timeout.Infinite);
            }
        }

        void HandleCommitFailure(List<TChange> items, Exception ex)
        {
            _consecutiveRetryCount++;
            // Taken changes go back into the queue so the retry sees them; they land behind any
            // change added in the meantime.
            RequeueItems(items);

            // On the third consecutive failure, report through InsertExceptionEvent and stop
            // rescheduling; the requeued changes wait for the next Add or Commit.
            if (_consecutiveRetryCount >= MaxConsecutiveRetries)
            {
                _eventAggregator?.GetEvent<InsertExceptionEvent>()
                    .Publish(new LogExceptionInfo
                    {
                        Title = "Background Document Update Failed",
                        Details = $"Max retries ({MaxConsecutiveRetries}) reached, abandoning {_changes.Count} pending changes. Last error: {ex.Message}",
                        Exception = ex
                    });
                _consecutiveRetryCount = 0;
            }
            else if (!_isDisposed) // add check for disposed before we attempt to retry...
            {
                _commitChangesTimer.Change(RetryDelayMs, Timeout.Infinite);
            }
        }

        void RequeueItems(List<TChange> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                _changes.TryAdd(item);
            }
        }

        public void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            // Set first so Add, Commit and any late timer callback all return early.
            _isDisposed = true;

            if (disposing)
            {
                // Stop the timer first so no new slice starts, then wait up to 10 s for a running
                // slice to leave the lock.
                _commitChangesTimer.Change(Timeout.Infinite, Timeout.Infinite);

                bool commitLockAcquired = Monitor.TryEnter(_commitLock, TimeSpan.FromSeconds(10));
                try
                {
                    if (!commitLockAcquired)
                    {
                        Debug.WriteLine(
                            "BackgroundDocumentUpdateProvider: Dispose could not acquire _commitLock within 10 s. " +
                            "Proceeding with resource cleanup despite potential concurrent timer callback.");
                    }

                    _commitChangesTimer.Dispose();
                    _changes.Dispose();
                    _fetchDocument.DisposeOf();
                    _updateDocument.DisposeOf();
                    _fetchDocument = null;
                    _updateDocument = null;
                }
                finally
                {
                    if (commitLockAcquired)
                        Monitor.Exit(_commitLock);
                }
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Commit()
        {
            if (!_isDisposed)
            {
                // Commits synchronously on the caller's thread, blocking up to 5 s for the lock.
                CommitChanges(null);
            }
        }

        // Barrier to synchronise with any in-flight timer callback. After return, either the
        // timer has fired and drained the collection, OR new changes were queued during this
        // call and a debounce slice is pending for commitDelayMs in the future.
        internal void WaitForPendingCommit()
        {
            if (_isDisposed) return;
            // 1. Cancel any pending timer slice so it cannot fire concurrently with our acquire.
            _commitChangesTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // 2. Wait for any in-flight callback to release _commitLock (up to 10 s).
            if (Monitor.TryEnter(_commitLock, TimeSpan.FromSeconds(10))) { Monitor.Exit(_commitLock); }
            // 3. If Add() was called between our cancellation and lock acquisition,
            //    the buffer still holds items — reschedule a timer slice.
            if (!_isDisposed && _changes.Count > 0) { _commitChangesTimer.Change(_commitDelayMs, Timeout.Infinite); }
        }
    }
}
