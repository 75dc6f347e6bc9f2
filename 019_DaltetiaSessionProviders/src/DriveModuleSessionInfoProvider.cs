/*
 * Keeps drive-module session positions, each a key with X, Y and a last-access time, in one LiteDB
 * document that is cached in memory and saved through a background batching saver. Reads and edits
 * work on the cached document under a private lock, loading it from the database on first use.
 * Each edit is also queued as a ChangeItem, which the saver later merges into its own copy of the
 * document and writes back under the connection's write lock. Removal, clearing and import write
 * the store directly, and first commit or wait for queued batches. The same object exports the
 * document for session-file save and restore, and hands out fallback positions, each source entry
 * at most once.
 */
using Daltetia.Cataloguing;
using Daltetia.Host.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Session.Providers
{
    /// <summary>
    /// Shared creation policy gives one instance per composition container, so both exported
    /// interfaces use the same cache and claim set.
    /// </summary>
    [Export(typeof(IDriveModuleSessionInfoProvider))]
    [Export(typeof(ISessionFileDatabase))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DriveModuleSessionInfoProvider : IDriveModuleSessionInfoProvider, ISessionFileDatabase, IDisposable
    {
        /// <summary>
        /// Guards _sessionItems and _fallbackClaimedKeys; wherever both are held, this lock is
        /// taken before the connection lock.
        /// </summary>
        readonly object _sessionItemsLock = new object();
        // Session keys that have already been handed out as a fallback position.
        readonly HashSet<string> _fallbackClaimedKeys = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Cached document; null until the first method that loads it, and replaced only by
        /// ApplyDatabase.
        /// </summary>
        AllDeviceModuleSessionInfosLiteDb _sessionItems;        
        bool _isDisposed;
        /// <summary>
        /// Supplies the LiteDB database and the reader-writer lock shared with other users of the
        /// connection.
        /// </summary>
        readonly UserCentricConn _connection;
        [ImportingConstructor]
        public DriveModuleSessionInfoProvider(UserCentricConn connection, ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, AllDeviceModuleSessionInfosLiteDb>> factory)
        {
            _connection = connection;
            // The lifetime context owns the saver and is disposed in Dispose after a final commit.
            _backgroundSaverLtc = factory.CreateExport();
            // This lambda loads the document the saver merges into. It returns null if the read
            // lock is not obtained within 5 seconds, and an empty document when the store has
            // none.
            _backgroundSaverLtc.Value.Init(() =>
            {
                if (!_connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                    return null;
                try
                {
                    return _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb { Items = new List<DriveModuleSessionInfoLiteDb>() };
                }
                finally
                {
                    _connection.Lock.ExitReadLock();
                }
            }, (changeSet, document) =>
            {
                // de-duplicate and write the latest coordinates for each key
                List<ChangeItem> toCommit = new List<ChangeItem>(changeSet);
                toCommit.Reverse(); // last write wins
                // Because the list was reversed, First() in each key group is the newest change.
                // For A(1,1), B(5,5), A(2,2) the reversed list is A(2,2), B, A(1,1), so A commits
                // (2,2).
                var distinctChanges = toCommit
                    .GroupBy(i => i.Key)
                    .Select(i => i.First())
                    .ToList();

                // Pairs each stored item with the change for its key. Keys already in the document
                // are updated in place, and if a key is stored more than once, every copy is
                // updated.
                var doubledChanges = document.Items
                    .Join(distinctChanges, docItem => docItem.Key, change => change.Key, (docItem, change) => new { docItem, change })
                    .ToList();

                // Keys of changes with no stored item; these become new entries.
                List<string> keysToInsert = distinctChanges
                    .Select(i => i.Key)
                    .Except(doubledChanges.Select(i => i.docItem.Key))
                    .ToList();

                foreach (var iChangeItem in doubledChanges)
                {
                    iChangeItem.docItem.LastAccessedOn = iChangeItem.change.LastAccessedOn;
                    iChangeItem.docItem.X = iChangeItem.change.X;
                    iChangeItem.docItem.Y = iChangeItem.change.Y;
                }

                // Joins back to recover the ChangeItem for each new key; keysToInsert is distinct,
                // so each key is added once.
                var inserts = keysToInsert
                    .Join(distinctChanges, k => k, change => change.Key, (k, change) => change);
                
                foreach (var iKey in inserts)
                {
                    document.Items.Add(new DriveModuleSessionInfoLiteDb()
                    {
                        Key = iKey.Key,
                        LastAccessedOn = iKey.LastAccessedOn,
                        X = iKey.X,
                        Y = iKey.Y
                    });
                }
                
                // Merging happens before the write lock is taken, so the lock is held only for the
                // Update. If the lock is not obtained within 5 seconds, a TimeoutException is
                // thrown and the store is not written.
                if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                    throw new TimeoutException("Failed to acquire write lock for DriveModuleSessionInfo database update.");
                try
                {
                    _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().Update(document);
                }
                finally
                {
                    _connection.Lock.ExitWriteLock();
                }
            }, 700);
        }
        /// <summary>
        /// Looks up one key in the cached document, loading it first if needed. On a match it
        /// stamps LastAccessedOn on the cached item only, queuing nothing, and returns a wrapper
        /// whose edits flow back through ApplyChange. An absent key returns false with null info.
        /// </summary>
        public bool TryFetch(string key, out IDriveModuleSessionInfo info)
        {
            AllDeviceModuleSessionInfosLiteDb tempSessionInfos;
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    // Lazy load: waits on the connection's read lock with no timeout. It falls
                    // back to an empty document with an empty list, so later code can use Items
                    // without a null check.
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                tempSessionInfos = _sessionItems;
                // Keys are compared with ordinal string equality.
                var sessionItem = tempSessionInfos.Items.FirstOrDefault(i => i.Key == key);
                if (sessionItem is null)
                {
                    info = null;
                    return false;
                }
                sessionItem.LastAccessedOn = DateTime.Now;
                
                info = new DriveModuleSessionInfo(sessionItem, ApplyChange);
                return true;
            }
        }

        /// <summary>
        /// Always returns true; with an empty document, infos is an empty list.
        /// </summary>
        public bool TryFetch(out IEnumerable<IDriveModuleSessionInfo> infos)
        {
            AllDeviceModuleSessionInfosLiteDb tempSessionInfos;
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                tempSessionInfos = _sessionItems;
                // The wrappers are built once, under _sessionItemsLock, into a snapshot list.
                infos = tempSessionInfos.Items.Select(sessionItem => new DriveModuleSessionInfo(sessionItem, ApplyChange)).ToList();
            }
            return true;
        }

        /// <summary>
        /// Callback invoked by DriveModuleSessionInfo wrappers with their current values. It
        /// updates the cached item if its key is still present, and queues the same values with one
        /// shared timestamp so the cache and the store agree.
        /// </summary>
        private void ApplyChange(DriveModuleSessionInfo obj)
        {
            var now = DateTime.Now;
            lock (_sessionItemsLock)
            {
                var docItem = _sessionItems?.Items?.FirstOrDefault(i => i.Key == obj.Key);
                if (docItem != null)
                {
                    docItem.X = obj.X;
                    docItem.Y = obj.Y;
                    docItem.LastAccessedOn = now;
                }
            }

            // Queued outside _sessionItemsLock; the saver persists it on a later commit.
            _backgroundSaverLtc.Value.Add(new ChangeItem()
            {
                Key = obj.Key,
                X = obj.X,
                Y = obj.Y,
                LastAccessedOn = now
            });
        }

        /// <summary>
        /// Adds a new entry to the cache and queues it so the saver inserts it into the store. A
        /// key already present throws ArgumentException carrying the key in Data["Key"], and the
        /// cache is left unchanged.
        /// </summary>
        public IDriveModuleSessionInfo Create(string key)
        {
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }

                var exItem = _sessionItems.Items.FirstOrDefault(i => i.Key == key);
                if (exItem != null)
                {
                    var exception = new System.ArgumentException("Key already in use");
                    exception.Data.Add("Key", key);
                    throw exception;
                }
                // Only Key and LastAccessedOn are set; X and Y keep their defaults, and the queued
                // ChangeItem copies those defaults.
                var sessionItem = new DriveModuleSessionInfoLiteDb() { Key = key, LastAccessedOn = DateTime.Now };
                _sessionItems.Items.Add(sessionItem);
                var change = new ChangeItem()
                {
                    X = sessionItem.X,
                    Y = sessionItem.Y,
                    Key = sessionItem.Key,
                    LastAccessedOn = DateTime.Now
                };

                _backgroundSaverLtc.Value.Add(change);
                return new DriveModuleSessionInfo(sessionItem, ApplyChange);
            }
        }

        /// <summary>
        /// Removes every cached entry whose key starts with keyPrefix and writes the whole document
        /// in one Update; when nothing matches, no write happens.
        /// </summary>
        public void RemoveByKeyPrefix(string keyPrefix)
        {
            // Queued changes are committed first, so a later batch cannot write removed keys back.
            _backgroundSaverLtc.Value.Commit();
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }

                // An empty prefix matches every key.
                var itemsToRemove = _sessionItems.Items.Where(i => i.Key.StartsWith(keyPrefix)).ToList();
                foreach (var item in itemsToRemove)
                {
                    _sessionItems.Items.Remove(item);
                }
                if (itemsToRemove.Any())
                {
                    // Waits on the write lock with no timeout, while _sessionItemsLock is still
                    // held.
                    _connection.Lock.EnterWriteLock();
                    try
                    {
                        _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().Update(_sessionItems);
                    }
                    finally
                    {
                        _connection.Lock.ExitWriteLock();
                    }
                }
            }
        }

        // Folds legacy drive-serial based session keys into rack-based keys by
        // pre-seeding an aliased entry with the current coordinates.
        public void MigrateLegacyKeysToRackBased(IReadOnlyList<(uint serialNumber, string legacyIp, string currentRackLocation, int ownerRack, int ownerPosition)> legacyMappings)
        {
            // A null or empty mapping list returns without loading or changing anything.
            if (legacyMappings == null || legacyMappings.Count == 0) return;

            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                            ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }

                // An empty store has nothing to alias, so nothing is queued.
                if (_sessionItems.Items.Count == 0) return;

                // Seeded with every current key, so an alias is never added twice, whether it
                // already existed or was created earlier in this same call.
                var existingKeys = new HashSet<string>(_sessionItems.Items.Select(i => i.Key), StringComparer.Ordinal);
                // Collected separately because adding to Items while it is being enumerated below
                // would throw.
                var toInsert = new List<DriveModuleSessionInfoLiteDb>();

                // Tuple elements bind by position, not by name: locationCode receives legacyIp,
                // position receives currentRackLocation, slot receives ownerRack and offset
                // receives ownerPosition.
                foreach ((uint driveSerial, string locationCode, string position, int slot, int offset) mapping in legacyMappings)
                {
                    // Mappings whose location or position is the default value produce no alias.
                    if (RackFormatter.IsDefaultRackLocation(mapping.locationCode)
                        || RackFormatter.IsDefaultPosition(mapping.position))
                    {
                        continue;
                    }

                    var locNorm = RackFormatter.NormalizeToTwoDigits(mapping.locationCode);
                    var posNorm = RackFormatter.NormalizeToTwoDigits(mapping.position);
                    var legacyTail = $"m{mapping.slot}i{mapping.offset}";
                    // The trailing slash keeps serial 42 from matching keys of serial 420.
                    var legacyPrefix = $"{mapping.driveSerial}/";
                    var legacyVirtualPrefix = $"virtual/{legacyPrefix}";

                    foreach (var sessionItem in _sessionItems.Items)
                    {
                        string suffix = null;
                        // A key such as "virtual/42/a/tune.explorer.view" or
                        // "42/a/tune.explorer.view" yields the suffix "a/tune.explorer.view"; a
                        // key equal to the prefix yields an empty suffix and is skipped.
                        if (sessionItem.Key.StartsWith(legacyVirtualPrefix, StringComparison.Ordinal))
                    {
                        suffix = sessionItem.Key.Substring(legacyVirtualPrefix.Length);
                    }
                    else if (sessionItem.Key.StartsWith(legacyPrefix, StringComparison.Ordinal))
                    {
                        suffix = sessionItem.Key.Substring(legacyPrefix.Length);
                    }

                    if (string.IsNullOrEmpty(suffix)) continue;

                        if (!suffix.EndsWith("/tune.explorer.view", StringComparison.Ordinal))
                        {
                            // Only the explorer view is migrated.
                            continue;
                        }

                        // With slot 1, offset 3 and normalized location L and position P, that
                        // suffix gives "rack/L/P/m1i3/a/tune.explorer.view".
                        var aliasKey = $"rack/{locNorm}/{posNorm}/{legacyTail}/{suffix}";
                        if (existingKeys.Contains(aliasKey))
                        {
                            // An existing rack-based entry is never overwritten.
                            continue;
                        }

                        // The alias copies the coordinates and access time; the legacy entry
                        // itself stays in place.
                        toInsert.Add(new DriveModuleSessionInfoLiteDb()
                        {
                            Key = aliasKey,
                            X = sessionItem.X,
                            Y = sessionItem.Y,
                            LastAccessedOn = sessionItem.LastAccessedOn
                        });
                        existingKeys.Add(aliasKey);
                    }
                }

                if (toInsert.Count == 0) return;

                // New entries go into the cache and are queued one by one so the saver inserts
                // them on its next commit; nothing is written directly here.
                _sessionItems.Items.AddRange(toInsert);

                foreach (var item in toInsert)
                {
                    _backgroundSaverLtc.Value.Add(new ChangeItem()
                    {
                        Key = item.Key,
                        X = item.X,
                        Y = item.Y,
                        LastAccessedOn = item.LastAccessedOn
                    });
                }
            }
        }

        /// <summary>
        /// Fallback for a missing session position: looks for the most recently
        /// accessed entry whose key ends with <paramref name="suffix"/>, contains
        /// <paramref name="preferredRackSegment"/>, has positive coordinates and
        /// has not been claimed yet. Returns true when such an entry was found.
        /// </summary>
        public bool TryFindFallbackPositionBySuffix(string suffix, string excludeKey, string preferredRackSegment, out double x, out double y, out string sourceKey)
        {
            x = 0d;
            y = 0d;
            sourceKey = null;
            // The out values are preset to 0, 0 and null, so every false return leaves them
            // defined.
            if (string.IsNullOrEmpty(suffix)) return false;
            if (string.IsNullOrEmpty(preferredRackSegment)) return false;

            lock (_sessionItemsLock)
            {
                // Never loads from the store: if nothing is cached yet, there is nothing to fall
                // back on.
                if (_sessionItems == null || _sessionItems.Items == null || _sessionItems.Items.Count == 0) return false;

                DriveModuleSessionInfoLiteDb best = null;
                foreach (var item in _sessionItems.Items)
                {
                    if (item.Key == excludeKey) continue;
                    if (!item.Key.EndsWith(suffix, StringComparison.Ordinal)) continue;
                    // Entries without positive coordinates are not anchored.
                    if (item.X <= 0 || item.Y <= 0) continue;
                    // Skip entries already handed out by an earlier fallback.
                    if (_fallbackClaimedKeys.Contains(item.Key)) continue;
                    // Only entries within the preferred rack segment qualify.
                    if (item.Key.IndexOf(preferredRackSegment, StringComparison.Ordinal) < 0) continue;
                    // Only a strictly newer LastAccessedOn replaces best, so ties keep the earlier
                    // item in list order. Of two qualifying entries accessed at t1 < t2, the t2
                    // entry wins.
                    if (best == null || item.LastAccessedOn > best.LastAccessedOn) best = item;
                }

                if (best == null) return false;

                x = best.X;
                y = best.Y;
                sourceKey = best.Key;

                // Claim the source key, the requesting key and every key that
                // shares the exact same coordinates.
                _fallbackClaimedKeys.Add(best.Key);
                // The requesting key is claimed as well, so later calls will not use it as a
                // source.
                if (!string.IsNullOrEmpty(excludeKey)) _fallbackClaimedKeys.Add(excludeKey);
                foreach (var item in _sessionItems.Items)
                {
                    if (item.Key == best.Key) continue;
                    // Exact double equality: only entries with identical coordinates are claimed,
                    // not nearby ones. Claims last until ApplyDatabase clears them.
                    if (item.X == best.X && item.Y == best.Y) _fallbackClaimedKeys.Add(item.Key);
                }
                return true;
            }
        }

        /// <summary>
        /// Empties the cached document and writes it back, leaving one empty document in the store.
        /// The document is loaded first if needed, so Update targets the stored document.
        /// </summary>
        public void ClearAll()
        {
            // Queued changes are committed first, so a later batch cannot write cleared keys back.
            _backgroundSaverLtc.Value.Commit();
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                _sessionItems.Items.Clear();
                _connection.Lock.EnterWriteLock();
                try
                {
                    _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().Update(_sessionItems);
                }
                finally
                {
                    _connection.Lock.ExitWriteLock();
                }
            }
        }
        #region ISessionFileDatabase
        /// <summary>
        /// Returns default when there are no entries. Otherwise Data references the cached document
        /// itself rather than a copy, LastEdited is the newest LastAccessedOn and Name is the
        /// document type's full name.
        /// </summary>
        public SessionDatabaseInformation GetDatabase()
        {
            lock (_sessionItemsLock)
            {
                if (_sessionItems is null)
                {
                    _connection.Lock.EnterReadLock();
                    try
                    {
                        _sessionItems = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>().FindAll().FirstOrDefault()
                        ?? new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    }
                    finally
                    {
                        _connection.Lock.ExitReadLock();
                    }
                }
                if (!_sessionItems.Items.Any())
                    return default;

                var database = new SessionDatabaseInformation()
                {
                    Data = _sessionItems,
                    LastEdited = _sessionItems.Items.Select(d => d.LastAccessedOn).DefaultIfEmpty().Max(),
                    Name = _sessionItems.GetType().ToString(),
                    Usage = Usage
                };
                return database;
            }
        }

        /// <summary>
        /// Imports a document given either as the typed object or as a LiteDB BsonDocument. Any
        /// other type, a mapping failure or a null Items list returns without changing anything.
        /// </summary>
        public void ApplyDatabase(object database)
        {
            AllDeviceModuleSessionInfosLiteDb sessionDatabase = null;
            if (database is AllDeviceModuleSessionInfosLiteDb sessionDb)
            {
                sessionDatabase = sessionDb;
            }
            else if (database is LiteDB.BsonDocument doc)
            {
                try
                {
                    sessionDatabase = LiteDB.BsonMapper.Global.ToObject<AllDeviceModuleSessionInfosLiteDb>(doc);
                }
                catch
                {
                    sessionDatabase = null;
                }
            }

            if (sessionDatabase == null || sessionDatabase.Items == null) return;

            // Waits for the saver's pending commit before the store is reset below.
            _backgroundSaverLtc.Value.WaitForPendingCommit();

            // Replace the stored document with an empty one
            lock (_sessionItemsLock)
            {
                // The store and the cache are replaced together while both locks are held. The
                // claim set is cleared because its keys belonged to the old data.
                _connection.Lock.EnterWriteLock();
                try
                {
                    var collection = _connection.Db.GetCollection<AllDeviceModuleSessionInfosLiteDb>();
                    var newCollectionItem = new AllDeviceModuleSessionInfosLiteDb() { Items = new List<DriveModuleSessionInfoLiteDb>() };
                    collection.DeleteAll();
                    collection.Insert(newCollectionItem);
                }
                finally
                {
                    _connection.Lock.ExitWriteLock();
                }
                _sessionItems = sessionDatabase;
                _fallbackClaimedKeys.Clear();
            }

            // Fill the background saver provider with new items for future saves
            foreach (var item in sessionDatabase.Items)
            {
                // The imported items are written by the saver on a later commit rather than here;
                // until then the store holds only the empty document.
                _backgroundSaverLtc.Value.Add(new ChangeItem()
                {
                    Key = item.Key,
                    X = item.X,
                    Y = item.Y,
                    LastAccessedOn = item.LastAccessedOn
                });
            }
        }

        /// <summary>
        /// Tells session-file code which database this provider supplies.
        /// </summary>
        public SessionDatabaseUsage Usage => SessionDatabaseUsage.DriveModuleSessionPositions;
        #endregion
        #region Dispose
        /// <summary>
        /// Commits queued changes once, then disposes the saver's lifetime context; later calls do
        /// nothing.
        /// </summary>
        void Dispose(bool disposing)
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
                        // During shutdown the underlying connection may already
                        // be disposed.
                    }
                    _backgroundSaverLtc.Dispose();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public event EventHandler SessionInformationChanged;

        /// <summary>
        /// One queued position update; the saver's commit merges these by Key, newest first.
        /// </summary>
        [DebuggerDisplay("{Key,nq}  (x,y)=({X}, {Y}), {LastAccessedOn}")]
        public sealed class ChangeItem
        {
            public string Key { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public DateTime LastAccessedOn { get; set; }
        }
        /// <summary>
        /// Assigned once in the constructor and used by every method that queues or commits
        /// changes.
        /// </summary>
        readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, AllDeviceModuleSessionInfosLiteDb>> _backgroundSaverLtc;
    }
}
