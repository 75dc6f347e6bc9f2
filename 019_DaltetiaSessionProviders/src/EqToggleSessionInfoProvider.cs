/*
 * Keeps EQ toggle session records, one per key, inside a single LiteDB document that is cached in
 * _sessionItems. Edits are not written directly: ApplyChange, FetchOrCreate and ApplyDatabase
 * queue ChangeItem snapshots on the background saver. The saver uses GetItems to read the stored
 * document and UpdateItems to merge a batch into it and write it back under the connection's write
 * lock. Every public read first calls FlushPendingChanges, so the cache holds everything queued
 * before it. Only records whose key starts with the group prefix are exported through GetDatabase
 * and accepted by ApplyDatabase.
 */
namespace Daltetia.Session.Providers;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Cataloguing;
using Daltetia.Diagnostics;
using Daltetia.Session;
using Daltetia.Xml;

using Xml;

[Export(typeof(IEqToggleSessionInfoProvider))]
[Export(typeof(ISessionFileDatabase))]
[PartCreationPolicy(CreationPolicy.Shared)]
sealed class EqToggleSessionInfoProvider : IEqToggleSessionInfoProvider, ISessionFileDatabase, IDisposable
{
    /// <summary>
    /// GetDatabase and ApplyDatabase only handle keys that begin with this prefix, compared
    /// ordinally; records with other keys are never exported or imported.
    /// </summary>
    private const string GroupKeyPrefix = "group/";

    /// <summary>
    /// Null until LoadDocument finds a stored document or LoadOrCreateDocument makes one;
    /// UpdateItems replaces it after each write.
    /// </summary>
    private AllEqToggleSessionInfoLiteDb? _sessionItems;
    private readonly BackgroundDocumentUpdateProvider<ChangeItem, AllEqToggleSessionInfoLiteDb> _backgroundSaver;

    private readonly UserCentricConn _connection;

    public event Action? SessionDataApplied;

    [ImportingConstructor]
    public EqToggleSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, AllEqToggleSessionInfoLiteDb> provider)
    {
        this._connection = connection;
        this._backgroundSaver = provider;
        // GetItems is the saver's read callback and UpdateItems is its write callback; the saver
        // decides when they run.
        this._backgroundSaver.Init(GetItems, UpdateItems, 700);
    }

    public bool TryFetch(string key, out IDeviceChannelEqToggleSessionInfo? info)
    {
        // Queued changes must be written and the cache replaced first, or the lookup below could
        // miss a key that was only queued.
        this.FlushPendingChanges();

        if (this.LoadDocument() == null)
        {
            info = null;
            return false;
        }

        var item = this._sessionItems!.Items.FirstOrDefault(i => i.Key == key);
        if (item == null)
        {
            info = null;
            return false;
        }

        // The wrapper gets ApplyChange as its callback, so later edits made through it go to the
        // saver queue.
        info = new DeviceChannelEqToggleSessionInfo(item, this.ApplyChange);
        return true;
    }

    public IDeviceChannelEqToggleSessionInfo FetchOrCreate(string key)
    {
        this.FlushPendingChanges();
        this.LoadOrCreateDocument();

        var item = this._sessionItems!.Items.FirstOrDefault(i => i.Key == key);
        if (item != null)
        {
            return new DeviceChannelEqToggleSessionInfo(item, this.ApplyChange);
        }

        var liteDb = new DeviceChannelEqToggleSessionInfoLiteDb { Key = key, LastAccessedOn = DateTime.Now };
        // The record goes into the cache at once so a repeat call with the same key finds it, and
        // it is also queued so the saver stores it.
        this._sessionItems.Items.Add(liteDb);
        this._backgroundSaver.Add(new ChangeItem
        {
            Key = liteDb.Key,
            DeviceHandle = liteDb.DeviceHandle,
            ChannelNumber = liteDb.ChannelNumber,
            Items = liteDb.Items,
            SelectedId = liteDb.SelectedId,
            LastAccessedOn = DateTime.Now,
        });

        return new DeviceChannelEqToggleSessionInfo(liteDb, this.ApplyChange);
    }

    public void Update(IDeviceChannelEqToggleSessionInfo info)
    {
        // Only checks that a document exists; the key is not looked up. The cast requires an info
        // object built by this provider.
        if (this.LoadDocument() == null)
            throw new InvalidOperationException("Session item not found.");

        this.ApplyChange((DeviceChannelEqToggleSessionInfo)info);
    }

    private AllEqToggleSessionInfoLiteDb? LoadDocument()
    {
        if (this._sessionItems == null)
        {
            // The read lock is only taken on a cache miss; once a document is cached, calls return
            // it without touching the database.
            this._connection.Lock.EnterReadLock();
            try
            {
                this._sessionItems = this._connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
            }
            finally
            {
                this._connection.Lock.ExitReadLock();
            }
        }

        return this._sessionItems;
    }

    public SessionDatabaseUsage Usage => SessionDatabaseUsage.DeviceInputChannelEqToggle;

    public SessionDatabaseInformation? GetDatabase()
    {
        this.FlushPendingChanges();

        var doc = this.LoadDocument();
        // A missing document gives a null list, and both null and empty lead to a null result.
        var groupItems = doc?.Items.Where(i => IsGroupKey(i.Key)).ToList();
        if (groupItems == null || !groupItems.Any())
            return null;

        return new()
        {
            Created = DateTime.Now,
            Usage = this.Usage,
            Data = groupItems,
            LastEdited = groupItems.Max(i => i.LastAccessedOn),
            Name = "GroupChannelEqToggle",
        };
    }

    public void ApplyDatabase(object databaseData)
    {
        // Input that is not enumerable is ignored, and elements of another type or without the
        // group prefix are dropped.
        if (databaseData is not System.Collections.IEnumerable collection)
            return;

        var items = collection.OfType<DeviceChannelEqToggleSessionInfoLiteDb>()
            .Where(i => IsGroupKey(i.Key))
            .ToList();

        if (!items.Any())
            return;

        this.FlushPendingChanges();
        var doc = this.LoadOrCreateDocument();

        foreach (DeviceChannelEqToggleSessionInfoLiteDb item in items)
        {
            item.LastAccessedOn = DateTime.Now;
            // An existing record with the same key is replaced; if the input holds one key twice,
            // the later element wins.
            doc.Items.RemoveAll(i => i.Key == item.Key);
            doc.Items.Add(item);

            this._backgroundSaver.Add(new ChangeItem
            {
                Key = item.Key,
                DeviceHandle = item.DeviceHandle,
                ChannelNumber = item.ChannelNumber,
                Items = item.Items,
                SelectedId = item.SelectedId,
                LastAccessedOn = item.LastAccessedOn,
            });
        }

        // Raised once after all items are queued, which may be before the saver has written them.
        this.SessionDataApplied?.Invoke();
    }

    private static bool IsGroupKey(string? key) => key != null && key.StartsWith(GroupKeyPrefix, StringComparison.Ordinal);

    private AllEqToggleSessionInfoLiteDb LoadOrCreateDocument()
    {
        if (this.LoadDocument() == null)
        {
            this._sessionItems = new AllEqToggleSessionInfoLiteDb
            {
                Id = LiteDB.ObjectId.NewObjectId(),
                Items = [],
            };

            this._connection.Lock.EnterWriteLock();
            try
            {
                // A fresh, empty document with a new ObjectId is stored so that later reads by
                // GetItems find a document to merge into.
                this._connection.Db.GetCollection<AllEqToggleSessionInfoLiteDb>().Upsert(this._sessionItems);
            }
            finally
            {
                this._connection.Lock.ExitWriteLock();
            }
        }

        return this._sessionItems!;
    }

    private void FlushPendingChanges()
    {
        // Waits for a commit in progress; if changes are still queued, it commits them and waits
        // again, so on return the queue has been written.
        this._backgroundSaver.WaitForPendingCommit();
        if (this._backgroundSaver.HasPending)
        {
            this._backgroundSaver.Commit();
            this._backgroundSaver.WaitForPendingCommit();
        }
    }

    /// <summary>
    /// Copies each entry into a new storage record so the queued snapshot holds no caller objects;
    /// the snapshot is stamped with the current time.
    /// </summary>
    private void ApplyChange(DeviceChannelEqToggleSessionInfo obj)
    {
        // Store collection storage safe items..
        var items = obj.Items.Select(eqToggleSessionInfo => new EqToggleSessionInfoLiteDb
        {
            Key = eqToggleSessionInfo.Key,
            Name = eqToggleSessionInfo.Name,
            IsLocked = eqToggleSessionInfo.IsLocked,
            CurveStates = eqToggleSessionInfo.CurveStates,
            ResetCurveStates = eqToggleSessionInfo.ResetCurveStates,
        })
        .ToList();

        this._backgroundSaver.Add(new ChangeItem
        {
            Key = obj.Key,
            DeviceHandle = obj.DeviceHandle,
            ChannelNumber = obj.ChannelNumber,
            Items = items,
            SelectedId = obj.SelectedId,
            LastAccessedOn = DateTime.Now,
        });
    }

    private AllEqToggleSessionInfoLiteDb? GetItems()
    {
        // Returns null when there is no database, the connection is disposed, the read lock is not
        // obtained within 5 seconds, or the connection is disposed during the read.
        UserCentricConn? conn = this._connection;
        LiteDB.ILiteDatabase? db = conn?.Db;
        if (db == null || conn!.IsDisposed)
            return null;

        try
        {
            if (!conn.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                return null;

            try
            {
                return db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
            }
            finally
            {
                conn.Lock.ExitReadLock();
            }
        }
        catch (ObjectDisposedException)
        {
            return null;
        }
    }

    private void UpdateItems(List<ChangeItem> changeSet, AllEqToggleSessionInfoLiteDb document)
    {
        UserCentricConn? conn = this._connection;
        LiteDB.ILiteDatabase? db = conn?.Db;
        if (db == null || conn!.IsDisposed)
            return;

        // Reverses the caller's list in place so the first item per key after grouping is the
        // newest. Example: queued A1, B1, A2 become A2, B1, A1, and A2 and B1 are kept.
        changeSet.Reverse();

        // De-dups from reversed changeset due to repeated preset changes in a short intveral.
        var changeSetDedups = changeSet.GroupBy(i => i.Key).Select(i => i.First()).ToList();

        // Pairs each document record with the change that has the same key; the query is lazy and
        // is enumerated again in each of the next two uses.
        var modified = document.Items
            .Join(changeSetDedups, docItem => docItem.Key, change => change.Key, (docItem, change) => new { docItem, change });
        // removedKeys holds the change keys that have no record in the document; these become the
        // new records appended below.
        var removedKeys = changeSetDedups.Select(i => i.Key)!.Except(modified.Select(i => i.docItem.Key)).ToList();

        foreach (var i in modified)
        {
            i.docItem.LastAccessedOn = i.change.LastAccessedOn;
            i.docItem.Items = i.change.Items;
            i.docItem.DeviceHandle = i.change.DeviceHandle;
            i.docItem.ChannelNumber = i.change.ChannelNumber;
            i.docItem.SelectedId = i.change.SelectedId;
        }

        var addition = removedKeys.Join(changeSetDedups, k => k, change => change.Key, (k, change) => change);
        foreach (var x in addition)
        {
            document.Items.Add(new()
            {
                Key = x.Key,
                LastAccessedOn = x.LastAccessedOn,
                Items = x.Items,
                DeviceHandle = x.DeviceHandle,
                ChannelNumber = x.ChannelNumber,
                SelectedId = x.SelectedId,
            });
        }

        try
        {
            conn.Lock.EnterWriteLock();
            try
            {
                // The whole document is written back in one update under the write lock.
                db.GetCollection<AllEqToggleSessionInfoLiteDb>().Update(document);
            }
            finally
            {
                conn.Lock.ExitWriteLock();
            }

            // If nothing was ever cached, the cache is re-read from the database; otherwise it
            // becomes this merged document. A disposed connection ends the write silently.
            if (this._sessionItems == null)
            {
                conn.Lock.EnterReadLock();
                try
                {
                    this._sessionItems = db.GetCollection<AllEqToggleSessionInfoLiteDb>().FindAll().FirstOrDefault();
                }
                finally
                {
                    conn.Lock.ExitReadLock();
                }
            }
            else
            {
                this._sessionItems = document;
            }
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Commits remaining queued changes before disposing the saver; an ObjectDisposedException from
    /// that commit is ignored.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            if (disposing)
            {
                try
                {
                    this._backgroundSaver.Commit();
                }
                catch (ObjectDisposedException)
                {
                }

                this._backgroundSaver.Dispose();
            }

            this.disposedValue = true;
        }
    }

    /// <summary>
    /// One queued snapshot of a record's fields, as applied by UpdateItems; only code in this
    /// assembly can set Key.
    /// </summary>
    [DebuggerDisplay(ThisCodeDisplayString.DebuggerDisplay)]
    public sealed class ChangeItem
    {
        public string? Key { get; internal set; }

        public int DeviceHandle { get; set; }

        public int ChannelNumber { get; set; }

        public DateTime LastAccessedOn { get; set; }

        public int SelectedId { get; set; }

        public IEnumerable<EqToggleSessionInfoLiteDb> Items { get; set; } = [];
    }

    private bool disposedValue = false;

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
    }
}
