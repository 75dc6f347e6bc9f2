/*
 * Keeps EQ toggle session data for device channels in one LiteDB document whose Items list holds
 * an entry per string key. Lookups load that document into a cached copy and hand out
 * DeviceChannelEqToggleSessionInfo wrappers whose edits call ApplyChange, which queues a snapshot
 * ChangeItem on a background saver instead of writing directly. The saver is given GetItems and
 * UpdateItems; UpdateItems takes a batch of changes and a document, keeps the newest change per
 * key, merges it, writes the document and replaces the cache. Lookups flush pending changes first,
 * and Dispose commits whatever is still queued.
 */
using Daltetia.Diagnostics;
using LiteDB;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Daltetia.Session.Providers
{
    [Export(typeof(IEqToggleSessionInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EqToggleSessionInfoProvider : IEqToggleSessionInfoProvider, IDisposable
    {
        /// <summary>
        /// Cached copy of the first stored document, loaded lazily. It stays null until a lookup or
        /// update finds a document, and UpdateItems swaps in each document it writes.
        /// </summary>
        private AllEqToggleSessionInfoLiteDb _sessionItems;
        private readonly BackgroundDocumentUpdateProvider<ChangeItem, AllEqToggleSessionInfoLiteDb> _backgroundSaver;
        private readonly UserCentricConn _connection;

        [ImportingConstructor]
        public EqToggleSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, AllEqToggleSessionInfoLiteDb> provider)
        {
            _connection = connection;
            _backgroundSaver = provider;
            // GetItems and UpdateItems are handed to the saver here, so it calls back into this
            // provider to read the document and to apply each batch; 700 is passed through
            // unchanged.
            _backgroundSaver.Init(GetItems, UpdateItems, 700);
        }

        public bool TryFetch(string key, out IDeviceChannelEqToggleSessionInfo info)
        {
            // Queued changes are committed before the lookup, so a key created or edited moments
            // ago is already in the cache that UpdateItems replaces.
            FlushPendingChanges();
            if (_sessionItems == null)
            {
                // The LiteDB query runs under the read lock. Only the first document is used, so
                // any further documents in the collection are ignored.
                _connection.Lock.EnterReadLock();
                try
                {
                    _sessionItems = _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                }
                finally
                {
                    _connection.Lock.ExitReadLock();
                }
            }

            if (_sessionItems == null)
            {
                info = null;
                return false;
            }

            // Keys compare with ordinal, case-sensitive string equality. A key with no entry
            // returns false with info set to null.
            var dbItem = _sessionItems.Items.FirstOrDefault(i => i.Key == key);
            if (dbItem == null)
            {
                info = null;
                return false;
            }

            // The wrapper is given ApplyChange, so edits to it are queued as snapshots for the
            // background saver rather than written at once.
            info = new DeviceChannelEqToggleSessionInfo(dbItem, ApplyChange);
            return true;
        }

        public IDeviceChannelEqToggleSessionInfo FetchOrCreate(string key)
        {
            FlushPendingChanges();
            if (_sessionItems == null)
            {
                _connection.Lock.EnterReadLock();
                try
                {
                    _sessionItems = _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                }
                finally
                {
                    _connection.Lock.ExitReadLock();
                }
            }

            if (_sessionItems == null)
            {
                // No document is stored yet, so an empty one is created and stored at once; later
                // batch updates call Update and need it to exist.
                _sessionItems = new AllEqToggleSessionInfoLiteDb
                {
                    Id = ObjectId.NewObjectId(),
                    Items = new List<DeviceChannelEqToggleSessionInfoLiteDb>()
                };

                _connection.Lock.EnterWriteLock();
                try
                {
                    _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().Upsert(_sessionItems);
                }
                finally
                {
                    _connection.Lock.ExitWriteLock();
                }
            }

            var dbItem = _sessionItems.Items.FirstOrDefault(i => i.Key == key);
            IDeviceChannelEqToggleSessionInfo deviceChannelEqToggleSessionInfo;
            if (dbItem != null)
            {
                deviceChannelEqToggleSessionInfo = new DeviceChannelEqToggleSessionInfo(dbItem, ApplyChange);
            }
            else
            {
                // A new entry starts with only its key and timestamp. It goes into the cache at
                // once, so a repeat call finds it. A ChangeItem with default handle, channel and
                // selection is also queued, so a later batch adds the entry to the stored
                // document.
                var dbValue = new DeviceChannelEqToggleSessionInfoLiteDb
                {
                    Key = key,
                    LastAccessedOn = DateTime.Now,
                };

                _sessionItems.Items.Add(dbValue);

                _backgroundSaver.Add(new ChangeItem
                {
                    Key = dbValue.Key,
                    DeviceHandle = dbValue.DeviceHandle,
                    ChannelNumber = dbValue.ChannelNumber,
                    Items = dbValue.Items,
                    SelectedId = dbValue.SelectedId,
                    LastAccessedOn = DateTime.Now,
                });
                deviceChannelEqToggleSessionInfo = new DeviceChannelEqToggleSessionInfo(dbValue, ApplyChange);
            }

            return deviceChannelEqToggleSessionInfo;
        }

        public void Update(IDeviceChannelEqToggleSessionInfo info)
        {
            if (_sessionItems == null)
            {
                _connection.Lock.EnterReadLock();
                try
                {
                    _sessionItems = _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                }
                finally
                {
                    _connection.Lock.ExitReadLock();
                }
            }

            if (_sessionItems == null)
            {
                throw new InvalidOperationException("Session item not found.");
            }
            // Update does not flush first. The cast throws InvalidCastException for any
            // implementation other than DeviceChannelEqToggleSessionInfo. The throw above fires
            // only when the database also holds no document.
            ApplyChange((DeviceChannelEqToggleSessionInfo)info);
        }

        private void FlushPendingChanges()
        {
            // The first wait lets a commit already in progress finish, so HasPending then reflects
            // only changes it did not take. Those are committed and waited on in turn, leaving
            // nothing queued before the caller reads.
            _backgroundSaver.WaitForPendingCommit();
            if (_backgroundSaver.HasPending)
            {
                _backgroundSaver.Commit();
                _backgroundSaver.WaitForPendingCommit();
            }
        }

        private void ApplyChange(DeviceChannelEqToggleSessionInfo obj)
        {
            // Each entry is copied into a new EqToggleSessionInfoLiteDb and the list is
            // materialised, so the queued change has its own list and entry objects. CurveStates
            // and ResetCurveStates are assigned as they are, not cloned.
            var eqToggleSessionInfoLiteDb = obj.Items
                .Select(eqToggleSessionInfo => new EqToggleSessionInfoLiteDb
                    {
                        Key = eqToggleSessionInfo.Key,
                        Name = eqToggleSessionInfo.Name,
                        IsLocked = eqToggleSessionInfo.IsLocked,
                        CurveStates = eqToggleSessionInfo.CurveStates,
                        ResetCurveStates = eqToggleSessionInfo.ResetCurveStates,
                    })
                .ToList();

            _backgroundSaver.Add(new ChangeItem
            {
                Key = obj.Key,
                DeviceHandle = obj.DeviceHandle,
                ChannelNumber = obj.ChannelNumber,
                Items = eqToggleSessionInfoLiteDb,
                SelectedId = obj.SelectedId,
                LastAccessedOn = DateTime.Now,
            });
        }


        private AllEqToggleSessionInfoLiteDb GetItems()
        {
            // ObjectDisposedException from the lock or the database yields null instead of
            // propagating.
            try
            {
                _connection.Lock.EnterReadLock();
                try
                {
                    var items = _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                    return items;
                }
                finally
                {
                    _connection.Lock.ExitReadLock();
                }
            }
            catch (ObjectDisposedException)
            {
                // Normal when cancel waiting for BackGroundDb on closing
                return null;
            }
        }

        private void UpdateItems(List<ChangeItem> changeSet, AllEqToggleSessionInfoLiteDb document)
        {
            // Reverse works in place on the list passed in, so the newest change comes first.
            // GroupBy keeps source order inside each group, so First picks the latest change per
            // key: A1, B1, A2 becomes A2, B1, A1 and reduces to A2 and B1.
            changeSet.Reverse();
            var nonRedundantChangeSet = changeSet
                .GroupBy(i => i.Key)
                .Select(i => i.First())
                .ToList();

            // if key exists in existing document update it, otherwise it is a new key to be added
            var changes = document.Items
                .Join(nonRedundantChangeSet,
                    docItem => docItem.Key,
                    change => change.Key,
                    (docItem, change) => new {docItem, change})
                .ToList();

            // new keys to the document
            var newKeys = nonRedundantChangeSet.Select(i => i.Key).Except(changes.Select(i => i.docItem.Key)).ToList();

            // Matched entries are updated in place on the document object; their Key stays as it
            // is.
            foreach (var chg in changes)
            {
                chg.docItem.LastAccessedOn = chg.change.LastAccessedOn;
                chg.docItem.Items = chg.change.Items;
                chg.docItem.DeviceHandle = chg.change.DeviceHandle;
                chg.docItem.ChannelNumber = chg.change.ChannelNumber;
                chg.docItem.SelectedId = chg.change.SelectedId;
            }

            // Joining the new keys back to the reduced set gives one ChangeItem per key missing
            // from the document, and each is appended as a new entry.
            var itemsToAdd = newKeys.Join(nonRedundantChangeSet, k => k, change => change.Key,
                (k, change) => change);
            foreach (var change in itemsToAdd)
            {
                document.Items.Add(new DeviceChannelEqToggleSessionInfoLiteDb
                {

                    Key = change.Key,
                    LastAccessedOn = change.LastAccessedOn,
                    Items = change.Items,
                    DeviceHandle = change.DeviceHandle,
                    ChannelNumber = change.ChannelNumber,
                    SelectedId = change.SelectedId,
                });
            }

            try
            {
                _connection.Lock.EnterWriteLock();
                try
                {
                    // LiteDB matches the stored document by its Id and replaces it whole, with all
                    // entries from this batch merged in.
                    _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().Update(document);
                }
                finally
                {
                    _connection.Lock.ExitWriteLock();
                }

                // If no cache existed, the stored document is read back. Otherwise the written
                // document becomes the cache, so later lookups see this batch without another
                // read.
                if (_sessionItems == null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                else
                {
                    // replace the new document
                    _sessionItems = document;
                }
            }
            catch (ObjectDisposedException)
            {
                // Normal when cancel waiting for BackGroundDb on closing
            }
        }
        #region Dispose code

        [DebuggerDisplay("")]
        public sealed class ChangeItem
        {
            public string Key { get; internal set; }

            public int DeviceHandle { get; set; }

            public int ChannelNumber { get; set; }

            public DateTime LastAccessedOn { get; set; }

            public int SelectedId { get; set; }
            public IEnumerable<EqToggleSessionInfoLiteDb> Items { get; set; } = new List<EqToggleSessionInfoLiteDb>();
        }

        /// <summary>
        /// Set by the first Dispose call, so a second call does nothing.
        /// </summary>
        private bool disposedValue;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        // Commits the changes still queued. ObjectDisposedException is ignored
                        // here, as it is in GetItems and UpdateItems.
                        _backgroundSaver.Commit();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        #endregion
    }
}
