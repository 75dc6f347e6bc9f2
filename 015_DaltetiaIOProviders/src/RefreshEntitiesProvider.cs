/*
 * Refreshes a set of entities by grouping them by device. It starts one synchroniser for each
 * device that can create one. It raises a single Completed or TimedOut once every group has
 * reported, or when a 20-second one-shot timer fires. The completion counts, gathered items,
 * active synchronisers and timer are shared state guarded by _completionLock. Each completion path
 * gets an action from TryCompleteAndDetach_RequiresLock under the lock and runs it after releasing
 * the lock, so subscribers never run while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IRefreshEntitiesProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class RefreshEntitiesProvider : IRefreshEntitiesProvider, IDisposable
    {
        /// <summary>
        /// Raised when at least one item was gathered. Its Items list is a snapshot.
        /// </summary>
        public event EventHandler<SynchronizationCompletedEventArgs> Completed;
        /// <summary>
        /// Raised when nothing was gathered. This also happens when every group finished but none
        /// returned items.
        /// </summary>
        public event EventHandler<EventArgs> TimedOut;
        

        /// <summary>
        /// This is null when the internal constructor is used. Every publish guards against null,
        /// so exceptions then go unreported.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// These are the synchronisers of the current Fill. They are detached and cleared on
        /// completion, Reset or Dispose.
        /// </summary>
        private readonly List<IEntitySynchroniser> _activeSynchronizers = new List<IEntitySynchroniser>();
        private readonly List<EntityBase> _completedItems = new List<EntityBase>();
        private readonly object _completionLock = new object();
        private bool _isDisposed = false;

        /// <summary>
        /// Fill sets the expected count to the number of device groups. Completions, timeouts and
        /// failed or non-synchronisable groups each add one to the actual count.
        /// </summary>
        private int _expectedCompletions = 0;
        private int _actualCompletions = 0;
        private Timer _globalTimeoutTimer;
        /// <summary>
        /// Ensures that each Fill raises at most one completion event, whichever of the completion
        /// paths gets there first.
        /// </summary>
        private bool _hasCompleted = false;

        // Timeouts: 10 seconds per group, 20 seconds global
        private static readonly TimeSpan SynchroniserTimeout = TimeSpan.FromSeconds(10);

        [ImportingConstructor]
        public RefreshEntitiesProvider(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        internal RefreshEntitiesProvider() { }

        public void Fill(IEnumerable<EntityBase> items)
        {
            try
            {
                // Group items by their device (null for orphaned items)
                var itemGroups = items.GroupBy(i => i.Device).ToList();

                // Failed and non-synchronisable groups raise no events, so this flag tells Fill to
                // check for completion itself after releasing the lock.
                bool immediateCompletion = false;
                List<LogExceptionInfo> pendingExceptions = null;

                // All the bookkeeping (Reset, expected counts, spinning up synchronizers and the global timeout) happens under the lock.
                // Completion events are raised after we release the lock.
                lock (_completionLock)
                {
                    // Monitor locks are re-entrant, so Reset's own lock is fine here. Reset drops
                    // the previous run's timer and synchronisers without raising any event for
                    // that run.
                    Reset();
                    // For example, with device A synchronisable, device B not, and some items with
                    // a null device, there are 3 groups. B and the null group count at once,
                    // giving 2 of 3, and A's event supplies the third.
                    _expectedCompletions = itemGroups.Count;

                    // Create and start synchronizers for all groups
                    foreach (var group in itemGroups)
                    {
                        if (group.Key is IDeviceEntitiesSynchronizable synchronizable)
                        {
                            try
                            {
                                var synchronizer = synchronizable.CreateSynchroniser(group, SynchroniserTimeout);
                                // The synchroniser is recorded before Start, so cleanup can still
                                // reach it if Start throws.
                                _activeSynchronizers.Add(synchronizer);

                                // Handlers are attached before Start so that an event raised early
                                // is not missed.
                                synchronizer.Completed += OnSynchronizerCompleted;
                                synchronizer.TimedOut += OnSynchronizerTimedOut;
                                synchronizer.Start();
                            }
                            catch (Exception ex)
                            {
                                if (pendingExceptions == null)
                                    pendingExceptions = new List<LogExceptionInfo>();

                                pendingExceptions.Add(new LogExceptionInfo
                                {
                                    Title = "Synchronizer Creation Failed",
                                    Details = "Failed to create or start synchronizer",
                                    Exception = ex
                                });

                                // A group whose synchroniser could not be created or started
                                // counts as finished, so the rest of the run can still complete.
                                _actualCompletions++;
                                immediateCompletion = true;
                            }
                        }
                        else
                        {
                            // Non-synchronizable items complete immediately
                            _actualCompletions++;
                            immediateCompletion = true;
                        }
                    }

                    // Set up global timeout

                    int pad = 20000;
                    // The period is Timeout.Infinite, so the timer fires once, 20000 ms after
                    // setup. With empty input there are no groups and no immediate completions, so
                    // only this timer ends the run.
                    _globalTimeoutTimer = new Timer(GlobalTimeoutCallback, null, pad, Timeout.Infinite);
                }

                // Publish any bookkeeping-error exceptions outside the lock
                if (pendingExceptions != null && _eventAggregator != null)
                {
                    // Errors are published after the lock is released, so event subscribers cannot
                    // block other completions.
                    var exceptionEvent = _eventAggregator.GetEvent<InsertExceptionEvent>();
                    foreach (var pending in pendingExceptions)
                        exceptionEvent.Publish(pending);
                }

                // If we had any immediate completions, check if we're now done
                if (immediateCompletion)
                    CheckForCompletion();
            }
            catch (Exception ex)
            {
                _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                {
                    Title = "RefreshEntitiesProvider.Fill Exception",
                    Details = "Unhandled exception in Fill method",
                    Exception = ex
                });

                throw; // Re-throw to maintain existing behavior
            }
        }

        /// <summary>
        /// The timer does not look at the counts. It ends the run with whatever has been gathered:
        /// Completed if any items arrived, otherwise TimedOut.
        /// </summary>
        private void GlobalTimeoutCallback(object state)
        {
            Action fireAndCleanup;
            lock (_completionLock)
            {
                fireAndCleanup = TryCompleteAndDetach_RequiresLock();
            }
            fireAndCleanup?.Invoke();
        }

        private void Reset()
        {
            lock (_completionLock)
            {
                _globalTimeoutTimer?.Dispose();
                _globalTimeoutTimer = null;

                _hasCompleted = false;

                CleanupActiveSynchronizers();
                _completedItems.Clear();
                _actualCompletions = 0;
                _expectedCompletions = 0;
            }
        }
        

        /// <summary>
        /// The comparison uses &gt;= rather than ==, so extra events still reach the completion
        /// check. TryCompleteAndDetach then stops a second firing.
        /// </summary>
        private void OnSynchronizerCompleted(object sender, SynchronizationCompletedEventArgs e)
        {
            Action fireAndCleanup = null;

            lock (_completionLock)
            {
                _actualCompletions++;

                // Aggregate completed items
                if (e.Items != null)
                    _completedItems.AddRange(e.Items);

                if (_actualCompletions >= _expectedCompletions)
                    fireAndCleanup = TryCompleteAndDetach_RequiresLock();
            }

            // Fire and cleanup outside the lock
            fireAndCleanup?.Invoke();
        }

        /// <summary>
        /// A timed-out group counts as finished but adds no items.
        /// </summary>
        private void OnSynchronizerTimedOut(object sender, EventArgs e)
        {
            Action fireAndCleanup = null;

            lock (_completionLock)
            {
                _actualCompletions++;

                if (_actualCompletions >= _expectedCompletions)
                    fireAndCleanup = TryCompleteAndDetach_RequiresLock();
            }

            // Fire and cleanup outside the lock
            fireAndCleanup?.Invoke();
        }

        /// <summary>
        /// Used only after Fill's setup, for groups counted during the loop.
        /// </summary>
        private void CheckForCompletion()
        {
            Action fireAndCleanup;
            lock (_completionLock)
            {
                if (_actualCompletions < _expectedCompletions) return;
                fireAndCleanup = TryCompleteAndDetach_RequiresLock();
            }
            fireAndCleanup?.Invoke();
        }

        /// <summary>
        /// The caller must hold the lock. It returns null when the run already finished. Otherwise
        /// it marks the run complete, stops the timer, snapshots the items and detaches the
        /// handlers so late events from these synchronisers are ignored. The returned action raises
        /// the event and then disposes the synchronisers.
        /// </summary>
        private Action TryCompleteAndDetach_RequiresLock()
        {
            if (_hasCompleted)
                return null;

            _hasCompleted = true;

            // Cancel global timeout
            _globalTimeoutTimer?.Dispose();
            _globalTimeoutTimer = null;

            SynchronizationCompletedEventArgs completedArgs = null;
            bool fireTimedOut = false;

            // The items are copied so that a later Fill clearing _completedItems cannot change the
            // list subscribers receive.
            if (_completedItems.Any())
            {
                completedArgs = new SynchronizationCompletedEventArgs
                {
                    Items = _completedItems.ToList()
                };
            }
            else
            {
                fireTimedOut = true;
            }

            var toDispose = _activeSynchronizers.ToArray();
            foreach (var sync in toDispose)
            {
                sync.Completed -= OnSynchronizerCompleted;
                sync.TimedOut -= OnSynchronizerTimedOut;
            }
            _activeSynchronizers.Clear();

            // Disposal sits in finally, so synchronisers are disposed even when a subscriber
            // throws. That exception still reaches the caller of the action.
            return () =>
            {
                try
                {
                    if (completedArgs != null)
                    {
                        Completed?.Invoke(this, completedArgs);
                    }
                    else if (fireTimedOut)
                    {
                        TimedOut?.Invoke(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    foreach (var sync in toDispose)
                    {
                        if (sync is IDisposable disposableSync)
                        {
                            try { disposableSync.Dispose(); }
                            catch (Exception ex)
                            {
                                _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                                {
                                    Title = "Synchronizer Disposal Failed",
                                    Details = "Exception while disposing synchronizer",
                                    Exception = ex
                                });
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Detaches and disposes the synchronisers straight away. Reset calls it under the lock;
        /// Dispose calls it without the lock.
        /// </summary>
        private void CleanupActiveSynchronizers()
        {
            var syncs = _activeSynchronizers.ToArray();
            _activeSynchronizers.Clear();

            foreach (var sync in syncs)
            {
                sync.Completed -= OnSynchronizerCompleted;
                sync.TimedOut -= OnSynchronizerTimedOut;

                if (sync is IDisposable disposableSync)
                {
                    try
                    {
                        disposableSync.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                        {
                            Title = "Synchronizer Disposal Failed",
                            Details = "Exception while disposing synchronizer",
                            Exception = ex
                        });
                    }
                }
            }
        }              

        /// <summary>
        /// The public Dispose is the only caller, always with disposing true. Repeated calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _globalTimeoutTimer?.Dispose();
                    _globalTimeoutTimer = null;

                    CleanupActiveSynchronizers();
                    _completedItems.Clear();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
