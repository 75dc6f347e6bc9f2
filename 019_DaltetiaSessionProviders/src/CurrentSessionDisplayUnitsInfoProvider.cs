/*
 * Loads, caches and saves the single display-settings document of the current session, and hands
 * out settings objects whose changes are written back in the background. TryFetch loads the first
 * stored document once and keeps it in _sessionItem. Every settings object returned by TryFetch or
 * Create calls ApplyChange when it changes, which queues a ChangeItem snapshot. With a commit
 * delay of 700 ms, the background updater takes the stored document, copies the newest queued
 * snapshot into it, replaces the cache, and upserts it under the connection's write lock.
 */
namespace Daltetia.Session.Providers
{
    using Cataloguing;
    using Database;
    using LiteDB;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICurrentSessionDisplayUnitsInfoProvider))]
    [Export(typeof(ISessionFileDatabase))]
    internal sealed class CurrentSessionDisplayUnitsInfoProvider : ICurrentSessionDisplayUnitsInfoProvider, ISessionFileDatabase, IDisposable
    {
        [ImportingConstructor]
        public CurrentSessionDisplayUnitsInfoProvider(UserCentricConn connection, ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, CurrentSessionDisplayUnitsInfoLiteDb>> factory)
        {
            _connection = connection;

            // The lifetime context is kept so that Dispose can flush pending changes and then
            // release the updater.
            _backgroundSaverLtc = factory.CreateExport();
            // fetchDocument supplies the current stored document. updateDocument merges the queued
            // change items into it and writes it back.
            _backgroundSaverLtc.Value.Init(
                fetchDocument: () =>
                {
                    // Waits at most five seconds for the shared read lock and gives up with null
                    // rather than blocking the background save.
                    if (!_connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                    {
                        return null;
                    }
                    // An empty collection yields a new blank document, so the later Upsert inserts
                    // it.
                    try
                    {
                        // LiteDb adds a lock for every process. It is a process wide lock on the data.
                        // If we try to open the file we get3 a stream not availble error. the usered centric
                        // snag is that we cant reopen the users file - it might be locked, might be a network stream
                        // etc.
                        // But to avoid holding up the user and timing out the requestor we add our own lock that can
                        // timeout. Like USB or net streams etc.
                        return _connection.Db.GetCollection<CurrentSessionDisplayUnitsInfoLiteDb>().FindAll().FirstOrDefault()
                            ?? new CurrentSessionDisplayUnitsInfoLiteDb();
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                },
                updateDocument: (changeSet, document) =>
                {
                    // A stable descending sort over the reversed list picks the newest change and,
                    // among equal timestamps, the one queued last. For example, items A and B both
                    // stamped at time t become B, A after reversing, and the sort keeps B first.
                    // An empty change set makes First throw.
                    var ordered = new List<ChangeItem>(changeSet);
                    ordered.Reverse();
                    var changeItem = ordered.OrderByDescending(i => i.LastAccessedOn).First();
                    // Only these fields are written. The UIScaleRatio in the change item has no
                    // document field, and the document's tune view fields keep their stored
                    // values.
                    document.LastAccessedOn = changeItem.LastAccessedOn;
                    document.AmbientTemprature = changeItem.AmbientTemprature;
                    document.DelayDisplayUnits = changeItem.DelayDisplayUnits;
                    document.BandwidthDisplayUnits = changeItem.BandwidthDisplayUnits;
                    document.PrepareDriveModuleSortType = changeItem.CurrentSortOrder;
                    document.UIScalePercent = changeItem.UIScalePercent;

                    // The cache is replaced before the write is attempted, so TryFetch and
                    // GetDatabase see the merged values even when the write lock below times out
                    // and nothing is written in this round.
                    lock (_sessionItemLock)
                    {
                        // ensure we fetch in-memory updated copy. Not likely to be updated any where
                        // but better implemented this way.
                        _sessionItem = document;
                    }

                    if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                    {
                        return;
                    }
                    try
                    {
                        _connection.Db.GetCollection<CurrentSessionDisplayUnitsInfoLiteDb>().Upsert(document);
                    }
                    finally
                    {
                        _connection.Lock.ExitWriteLock();
                    }
                },
                commitDelayMs: 700);
        }

        public bool TryFetch(out ICurrentSessionDisplayUnitsInfo info)
        {
            CurrentSessionDisplayUnitsInfoLiteDb localSessionItem;
            // Holds _sessionItemLock while waiting, without a timeout, for the read lock, so other
            // users of _sessionItemLock also wait until the first load finishes.
            lock (_sessionItemLock)
            {
                if (null == _sessionItem)
                {
                    //if fetch is not performed but only for the display units info.
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItem = _connection.Db.GetCollection<CurrentSessionDisplayUnitsInfoLiteDb>().FindAll().FirstOrDefault();
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                localSessionItem = _sessionItem;
            }

            // With no stored document and nothing created or applied yet, this fails and the
            // caller has to use Create.
            if (null == localSessionItem)
            {
                info = null;
                return false;
            }
            else
            {
                // Changes the cached document itself, which GetDatabase reports as LastEdited; the
                // new time is only written to the file by a later save.
                localSessionItem.LastAccessedOn = DateTime.Now;
                // Each call builds a new settings object over the same cached document. Each
                // object holds its own copies of the values, so a change made on one is not seen
                // by another.
                info = new CurrentSessionDisplayUnitsInfo(localSessionItem, ApplyChange);
                return true;
            }
        }

        /// <summary>
        /// Snapshots every value of the changed object with the current time, which updateDocument
        /// uses to pick the newest snapshot of a batch.
        /// </summary>
        private void ApplyChange(CurrentSessionDisplayUnitsInfo obj)
        {
            _backgroundSaverLtc.Value.Add(new ChangeItem
            {
                AmbientTemprature = obj.AmbientTemprature,
                DelayDisplayUnits = obj.DelayDisplayUnits,
                BandwidthDisplayUnits = obj.BandwidthDisplayUnits,
                LastAccessedOn = DateTime.Now,
                CurrentSortOrder = obj.CurrentSortOrder,
                UIScaleRatio = obj.UIScaleRatio,
                UIScalePercent = obj.UIScalePercent
            });
        }

        public ICurrentSessionDisplayUnitsInfo Create()
        {
            // Only the in-memory cache is checked. After a successful TryFetch or an earlier
            // Create this throws. A stored document that has not been loaded yet does not stop it,
            // and the queued change then overwrites that document's fields on the next save.
            lock (_sessionItemLock)
            {
                if (null != _sessionItem)
                {
                    throw new ArgumentException("session item already exists.");
                }

                var document = new CurrentSessionDisplayUnitsInfoLiteDb()
                {
                    LastAccessedOn = DateTime.Now
                };
                _sessionItem = document;
                // Queues the blank values so the new document is persisted after the commit delay
                // even if nothing else changes.
                _backgroundSaverLtc.Value.Add(new ChangeItem
                {
                    AmbientTemprature = document.AmbientTemprature,
                    DelayDisplayUnits = document.DelayDisplayUnits,
                    BandwidthDisplayUnits = document.BandwidthDisplayUnits,
                    LastAccessedOn = DateTime.Now,
                    CurrentSortOrder = document.PrepareDriveModuleSortType,
                    UIScaleRatio = 1,
                    UIScalePercent = document.UIScalePercent
                });
                return new CurrentSessionDisplayUnitsInfo(document, ApplyChange);
            }
        }


        public SessionDatabaseInformation GetDatabase()
        {
            lock (_sessionItemLock)
            {
                // Stays null until TryFetch finds a document, or until Create or ApplyDatabase
                // sets one.
                if (_sessionItem == null)
                    return null;

                return new SessionDatabaseInformation()
                {
                    Data = _sessionItem,
                    LastEdited = _sessionItem.LastAccessedOn,
                    Name = _sessionItem.GetType().ToString(),
                    Usage = Usage
                };
            }
        }

        public void ApplyDatabase(object database)
        {
            // Objects of any other type are ignored, with no error and no event.
            if (database is CurrentSessionDisplayUnitsInfoLiteDb item)
            {
                lock (_sessionItemLock)
                    _sessionItem = item;

                // Sends the applied values through the same background path, so they reach the
                // file only after the commit delay, while the event below is raised at once.
                _backgroundSaverLtc.Value.Add(new ChangeItem
                {
                    AmbientTemprature = item.AmbientTemprature,
                    DelayDisplayUnits = item.DelayDisplayUnits,
                    BandwidthDisplayUnits = item.BandwidthDisplayUnits,
                    LastAccessedOn = DateTime.Now,
                    CurrentSortOrder = item.PrepareDriveModuleSortType,
                    UIScaleRatio = 1,
                    UIScalePercent = item.UIScalePercent
                });

                SessionInformationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SessionDatabaseUsage Usage => SessionDatabaseUsage.SessionDisplayUnits;

        public event EventHandler SessionInformationChanged;

        private bool _isDisposed = false;
        /// <summary>
        /// Guards _sessionItem; the connection's reader-writer lock separately guards database
        /// access.
        /// </summary>
        private readonly object _sessionItemLock = new object();
        private readonly UserCentricConn _connection;
        private readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, CurrentSessionDisplayUnitsInfoLiteDb>> _backgroundSaverLtc;
        private CurrentSessionDisplayUnitsInfoLiteDb _sessionItem;

        /// <summary>
        /// Commits pending changes before disposing the updater. An ObjectDisposedException from
        /// the commit is ignored so that the context is still disposed, and _isDisposed makes this
        /// run only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {

                    try
                    {
                        _backgroundSaverLtc.Value.Commit();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    _backgroundSaverLtc.Dispose();
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Snapshot of one edit. updateDocument picks one item per batch; items are not merged field
        /// by field.
        /// </summary>
        [DebuggerDisplay("(temp, delayUnits, bandwidthUnits)=({AmbientTemprature}, {DelayDisplayUnits}, {BandwidthDisplayUnits}), {LastAccessedOn}, {CurrentSortOrder}, {UIScaleRatio}, {UIScalePercent}")]
        public sealed class ChangeItem
        {
            public double AmbientTemprature { get; set; }
            public DelayDisplayUnits DelayDisplayUnits { get; set; }
            public BandwidthDisplayUnits BandwidthDisplayUnits { get; set; }
            public DateTime LastAccessedOn { get; set; }
            public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum CurrentSortOrder { get; set; }
            public double UIScaleRatio { get; set; }
            public double UIScalePercent { get; set; }
        }
    }
}
