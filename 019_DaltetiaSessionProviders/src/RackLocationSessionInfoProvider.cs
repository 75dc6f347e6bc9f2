/*
 * Shared provider for the rack location name map, kept as one document on the user-centric LiteDB
 * connection. Fetch loads or creates that document and wraps it in a RackLocationSessionInfo.
 * Edits to the wrapper come back through ApplyChange as map snapshots queued on a
 * BackgroundDocumentUpdateProvider. After the 700 ms debounce the saver reads the current
 * document, writes the newest snapshot over it and raises SessionChanged with a fresh wrapper.
 * Database access goes through the connection's reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Cataloguing;
using System.Threading;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IRackLocationSessionInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class RackLocationSessionInfoProvider : IRackLocationSessionInfoProvider, IDisposable
    {
        RackLocationSessionInfoLiteDb _sessionItems;
        bool _isDisposed = false;
        readonly UserCentricConn _connection;
        /// <summary>
        /// The lifetime context owns the non-shared saver export, and disposing the context
        /// releases it.
        /// </summary>
        readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, RackLocationSessionInfoLiteDb>> _backgroundSaverLtc;

        public EventHandler<IRackLocationSessionInfo> SessionChanged { get; set; }

        public SessionDatabaseUsage Usage => SessionDatabaseUsage.RackLocationNames;

        [ImportingConstructor]
        public RackLocationSessionInfoProvider(
            UserCentricConn connection,
            ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, RackLocationSessionInfoLiteDb>> factory)
        {
            _connection = connection;
            _backgroundSaverLtc = factory.CreateExport();
            // The fetch delegate returns null if the connection is unusable, the read lock is not
            // obtained within 5 s, or the connection is disposed. The saver treats a null document
            // as a retry: it reschedules after 1 s and gives up after three consecutive misses.
            _backgroundSaverLtc.Value.Init(
                () =>
                {
                    if (_connection == null || _connection.IsDisposed || _connection.Db == null)
                        return null;

                    try
                    {
                        if (!_connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                            return null;
                        try
                        {
                            // Only the first document in the collection is used. If none exists,
                            // null is returned and the commit is retried.
                            return _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>().FindAll().FirstOrDefault();
                        }
                        finally
                        {
                            _connection.Lock.ExitReadLock();
                        }
                    }
                    catch (ObjectDisposedException) { return null; }
                },
                (changeSet, document) =>
                {
                    if (_connection == null || _connection.IsDisposed || _connection.Db == null)
                        return;

                    // Each ChangeItem carries a full copy of the map, so only the last one in a
                    // batch matters. For example, three edits in quick succession queue three
                    // snapshots, and only the third is written.
                    var last = changeSet.Last();

                    // Reusing the existing document's Id makes Update replace that document
                    // instead of adding a second one.
                    var sessionInfo = new RackLocationSessionInfoLiteDb
                    {
                        Id = document.Id,
                        RackLocationNameMap = last.RackLocationNameMap
                    };

                    try
                    {
                        // A lock timeout throws, so the saver requeues the batch and retries. An
                        // ObjectDisposedException is swallowed, and SessionChanged is then
                        // skipped.
                        if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                            throw new TimeoutException("Failed to acquire write lock for RackLocationSessionInfo database update.");
                        try
                        {
                            _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>().Update(sessionInfo); // LiteDb will really only work sequentially... 
                        }
                        finally
                        {
                            _connection.Lock.ExitWriteLock();
                        }
                    }
                    catch (ObjectDisposedException) { return; }

                    // Raised only after a successful write, on whichever thread ran the commit
                    // (usually the timer callback), with a new wrapper over the written map.
                    SessionChanged?.Invoke(this, new RackLocationSessionInfo(sessionInfo, ApplyChange));
                }, 700);
        }

        /// <summary>
        /// Each call returns a new, independent wrapper. Edits made through other wrappers show up
        /// here only after they are saved and fetched again.
        /// </summary>
        public IRackLocationSessionInfo Fetch()
        {
            return new RackLocationSessionInfo(GetSessionInfoFromDb(), ApplyChange);
        }

        RackLocationSessionInfoLiteDb GetSessionInfoFromDb()
        {
            // Takes the write lock rather than a read lock because it may insert the default
            // document, and it waits without a timeout, unlike the background delegates.
            _connection.Lock.EnterWriteLock();
            try
            {
                var collection = _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>();
                var existing = collection.FindAll().ToList();
                if (existing.Any())
                    return existing.First();

                var defaultInfo = new RackLocationSessionInfoLiteDb();
                collection.Insert(defaultInfo);
                return defaultInfo;
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The map is copied so that later edits to the wrapper cannot change a snapshot that is
        /// already queued.
        /// </summary>
        void ApplyChange(RackLocationSessionInfo obj)
        {
            _backgroundSaverLtc.Value.Add(new ChangeItem
            {
                RackLocationNameMap = obj.CopyMap(),
                LastAccessedOn = DateTime.Now
            });
        }

        /// <summary>
        /// Commits pending changes synchronously before disposing the saver. Calls to ApplyChange
        /// after that are ignored, because Add returns early on a disposed saver.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Flush pending changes while connection is still alive to prevent data loss.
                    try { _backgroundSaverLtc?.Value?.Commit(); } catch (ObjectDisposedException) { }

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
        /// Queued snapshot of the entire rack location name map.
        /// </summary>
        public sealed class ChangeItem
        {
            public Dictionary<string, string> RackLocationNameMap { get; set; }
            public DateTime LastAccessedOn { get; set; }
        }
    }
}
