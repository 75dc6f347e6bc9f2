/*
 * Keeps one rack-location session document in a LiteDB collection and creates an empty one on the
 * first fetch if the collection is empty. Each info object handed out gets ApplyChange as its
 * callback, so edits are queued as ChangeItem snapshots on a background update provider. The
 * constructor sets that provider up with a loader, a writer and the value 700. The writer stores
 * the newest queued map over the document under the connection's write lock, then raises
 * SessionChanged. Disposal commits pending changes before releasing the provider export.
 */
using LiteDB;
using Daltetia.Cataloguing;
using Daltetia.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Session.Providers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRackLocationSessionInfoProvider))]
    internal sealed class RackLocationSessionInfoProvider : IRackLocationSessionInfoProvider, IDisposable
    {
        #region Variables
        private RackLocationSessionInfoLiteDb _sessionItems;
        private bool _isDisposed;

        private readonly UserCentricConn _connection;
        private readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, RackLocationSessionInfoLiteDb>> _backgroundSaverLtc;
        #endregion

        #region Events
        public EventHandler<IRackLocationSessionInfo> SessionChanged { get; set; }
        public SessionDatabaseUsage Usage => SessionDatabaseUsage.LocationHandling;
        #endregion

        #region Constructors
        [ImportingConstructor]
        public RackLocationSessionInfoProvider(UserCentricConn connection, ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, RackLocationSessionInfoLiteDb>> factory)
        {
            _connection = connection;
            _backgroundSaverLtc = factory.CreateExport();
            _backgroundSaverLtc.Value.Init(
                () =>
                {
                    // The loader returns the first stored document, or null if there is none. It
                    // waits at most five seconds for the read lock and throws TimeoutException if
                    // the lock is not free by then.
                    if (!_connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                        throw new TimeoutException("Failed to acquire read lock for RackLocationSessionInfo.");
                    try
                    {
                        return _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>().FindAll().FirstOrDefault();
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                },
                (changeSet, document) =>
                {
                    // Only the last change in the batch is persisted. For example, three edits
                    // queued together write just the third map. LastAccessedOn is not copied into
                    // the stored document.
                    ChangeItem lastAction = changeSet.Last();

                    // A new object is built with the loaded document's Id, so Update replaces that
                    // same record.
                    RackLocationSessionInfoLiteDb docToUpdate = new RackLocationSessionInfoLiteDb()
                    {
                        Id = document.Id,
                        RackLocationNameMap = lastAction.RackLocationNameMap
                    };

                    if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                        throw new TimeoutException("Failed to acquire write lock for RackLocationSessionInfo database update.");
                    try
                    {
                        _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>().Update(docToUpdate);
                    }
                    finally
                    {
                        _connection.Lock.ExitWriteLock();
                    }

                    // The event is raised after the write lock is released, so handlers do not run
                    // while holding it.
                    SessionChanged?.Invoke(this, new RackLocationSessionInfo(docToUpdate, ApplyChange));
                },
                700);
        }
        #endregion

        #region IRackLocationSessionInfoProvider Members
        public IRackLocationSessionInfo Fetch()
        {
            return new RackLocationSessionInfo(GetSessionInfoFromDb(), ApplyChange);
        }
        #endregion

        #region Methods
        private RackLocationSessionInfoLiteDb GetSessionInfoFromDb()
        {
            // A write lock is taken here with no timeout because this call may insert a document.
            // It blocks until every other reader and writer has left.
            _connection.Lock.EnterWriteLock();
            try
            {
                var collection = _connection.Db.GetCollection<RackLocationSessionInfoLiteDb>();
                var collectionList = collection.FindAll().ToList();
                if (collectionList.Any())
                    return collectionList.First();

                var result = new RackLocationSessionInfoLiteDb();
                collection.Insert(result);
                return result;
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Queues a map copy stamped with the current local time. Nothing is written to the
        /// database here; the background provider does that later through the writer above.
        /// </summary>
        private void ApplyChange(RackLocationSessionInfo obj)
        {
            _backgroundSaverLtc.Value.Add(new ChangeItem()
            {
                RackLocationNameMap = obj.CopyMap(),
                LastAccessedOn = DateTime.Now
            });
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls commit and release the export only once.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Pending changes are flushed before teardown. If the provider is already
                    // disposed, the exception is swallowed so the export is still released.
                    try
                    {
                        _backgroundSaverLtc?.Value?.Commit();
                    }
                    catch (ObjectDisposedException) { }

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
        #endregion

        #region ChangeItem
        public sealed class ChangeItem
        {
            public Dictionary<string, string> RackLocationNameMap { get; set; }
            public DateTime LastAccessedOn { get; set; }
        }
        #endregion
    }
}
