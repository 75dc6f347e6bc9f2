/*
 * Keeps group session state as a lazily loaded, read-only collection of GroupSessionInfo objects,
 * backed by one AllGroupInfosLiteDb document in a LiteDB database shared through UserCentricConn
 * and its reader-writer lock. Each live item is wired to Altered. Altered compares the live items
 * with the stored document and queues a ChangeItem snapshot for every difference in a background
 * updater. That updater reads the document through FetchDocumentForBackgroundSave, then has
 * ApplyChangesToDocument merge the newest change per group number and write it back. ApplyDatabase
 * waits for pending commits, rewrites the database, then rebinds the live items, queues the groups
 * again and raises SessionDataApplied. Dispose commits what is still pending before releasing the
 * updater.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Session.Providers
{

    [Export(typeof(IGroupSessionInfoProvider))]
    [Export(typeof(Daltetia.Cataloguing.ISessionFileDatabase))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupSessionInfoProvider : IGroupSessionInfoProvider, Daltetia.Cataloguing.ISessionFileDatabase, System.IDisposable
    {
        /// <summary>
        /// Null until the first Fetch or ApplyDatabase. The reference is replaced as a whole rather
        /// than edited, so a collection already handed out never changes under its holder.
        /// </summary>
        private ReadOnlyCollection<GroupSessionInfo> _sessionItems;
        private bool _isDisposed;
        /// <summary>
        /// Its Lock guards every access to Db made in this class.
        /// </summary>
        private readonly UserCentricConn _connection;
        /// <summary>
        /// Owns this provider's updater instance and is disposed in Dispose.
        /// </summary>
        private readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, AllGroupInfosLiteDb>> _backgroundSaverLtc;

        /// <summary>Raised after <see cref="ApplyDatabase"/> has rebound the live session item collection.</summary>
        public event System.Action SessionDataApplied;

        /// <summary>
        /// Guards only the _sessionItems reference. Altered copies the reference under it and then
        /// does its database work without holding it.
        /// </summary>
        private readonly object _sessionItemsLock = new object();



        [ImportingConstructor]
        public GroupSessionInfoProvider(UserCentricConn connection, ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, AllGroupInfosLiteDb>> providerFactory)
        {
            _connection = connection;
            // The export factory creates a separate updater for this provider. Init registers the
            // read and merge callbacks below.
            _backgroundSaverLtc = providerFactory.CreateExport();
            _backgroundSaverLtc.Value.Init(
                FetchDocumentForBackgroundSave,
                ApplyChangesToDocument,
                700);
        }

        /// <summary>
        /// Returns null when there is no database or no read lock is obtained within 5 seconds.
        /// ApplyChangesToDocument does nothing for a null document.
        /// </summary>
        private AllGroupInfosLiteDb FetchDocumentForBackgroundSave()
        {
            if (_connection?.Db == null) return null;
            if (!_connection.Lock.TryEnterReadLock(System.TimeSpan.FromSeconds(5)))
                return null;
            try
            {
                // All groups live in the Items of a single document, so only the first document
                // found is used.
                return _connection.Db.GetCollection<AllGroupInfosLiteDb>().FindAll().FirstOrDefault();
            }
            finally
            {
                _connection.Lock.ExitReadLock();
            }
        }

        private void ApplyChangesToDocument(List<ChangeItem> changeSet, AllGroupInfosLiteDb document)
        {
            if (_connection?.Db == null || document == null) return;

            // Take the latest change per group number (changeSet is in call order, so reversing
            // the enumerable and taking the first of each group yields the newest write per key).
            var distinctChangeSetItems = changeSet
                .AsEnumerable()
                .Reverse()
                .GroupBy(i => i.Number)
                .Select(i => i.First()).ToList();

            // Apply the changes directly onto the Entity Objects in memory
            var groupedItems = document.Items
                .Join(distinctChangeSetItems,
                    docItem => docItem.Number,
                    change => change.Number,
                    (docItem, change) => new { docItem, change });

            // Group numbers that have a change but no document entry. For example, changes for
            // groups 1, 2 and 4 against a document holding 1 and 2 give [4], which is inserted
            // below.
            var docItemNumbers = distinctChangeSetItems.Select(i => i.Number).Except(groupedItems.Select(i => i.docItem.Number)).ToList();

            // Copies every field except Number. Lists and curve state are assigned by reference,
            // so the document shares them with the ChangeItem.
            foreach (var item in groupedItems)
            {
                item.docItem.LastAccessedOn = item.change.LastAccessedOn;
                item.docItem.X = item.change.X;
                item.docItem.Y = item.change.Y;
                item.docItem.Name = item.change.Name;
                item.docItem.Color = item.change.Color;
                item.docItem.MixerPosition = item.change.MixerPosition;
                item.docItem.IsVisible = item.change.IsVisible;
                item.docItem.BellCurves = item.change.BellCurves;
                item.docItem.HighShelfCurve = item.change.HighShelfCurve;
                item.docItem.LowShelfCurves = item.change.LowShelfCurves;
                item.docItem.MasterGain = item.change.MasterGain;
                item.docItem.MasterDelayTime = item.change.MasterDelayTime;
                item.docItem.IsMasterMuted = item.change.IsMasterMuted;
                item.docItem.Members = item.change.Members;
                item.docItem.ProvisionalMembers = item.change.ProvisionalMembers;
            }
            // Finds the change for each missing number. distinctChangeSetItems holds one change
            // per number, so each new group is added once.
            var insertItems = docItemNumbers
                .Join(distinctChangeSetItems, k => k, change => change.Number, (k, change) => change);

            foreach (var setItem in insertItems)
            {
                document.Items.Add(new GroupSessionInfoConfigItemLiteDb
                {
                    LastAccessedOn = setItem.LastAccessedOn,
                    X = setItem.X,
                    Y = setItem.Y,
                    Name = setItem.Name,
                    Color = setItem.Color,
                    MixerPosition = setItem.MixerPosition,
                    IsVisible = setItem.IsVisible,
                    Number = setItem.Number,
                    BellCurves = setItem.BellCurves,
                    HighShelfCurve = setItem.HighShelfCurve,
                    LowShelfCurves = setItem.LowShelfCurves,
                    MasterGain = setItem.MasterGain,
                    MasterDelayTime = setItem.MasterDelayTime,
                    IsMasterMuted = setItem.IsMasterMuted,
                    Members = setItem.Members,
                    ProvisionalMembers = setItem.ProvisionalMembers
                });
            }

            // Unlike the read path, which returns null, a write lock not obtained within 5 seconds
            // throws to the updater. By then the document has already been changed in memory.
            if (!_connection.Lock.TryEnterWriteLock(System.TimeSpan.FromSeconds(5)))
                throw new System.TimeoutException("Failed to acquire write lock for GroupSessionInfo database update.");
            try
            {
                // Writes the whole merged document back in one update.
                _connection.Db.GetCollection<AllGroupInfosLiteDb>().Update(document);
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }


        /// <summary>
        /// Identifies this database to the cataloguing side. The same value is returned in
        /// GetDatabase.
        /// </summary>
        public Daltetia.Cataloguing.SessionDatabaseUsage Usage { get { return Daltetia.Cataloguing.SessionDatabaseUsage.GroupSessionInfo; } }

        /// <summary>
        /// Waits for the read lock with no timeout. When nothing is stored it returns a new
        /// document with an empty Items list, without inserting it.
        /// </summary>
        private AllGroupInfosLiteDb GetGroupInfoFromDb()
        {
            _connection.Lock.EnterReadLock();
            try
            {
                var result = _connection.Db.GetCollection<AllGroupInfosLiteDb>().FindAll().FirstOrDefault();
                if (result == null)
                {
                    result = new AllGroupInfosLiteDb();
                    result.Items = new List<GroupSessionInfoConfigItemLiteDb>();
                }
                return result;
            }
            finally
            {
                _connection.Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The first call loads the stored document and wires each entry to Altered. Later calls
        /// return the same collection until ApplyDatabase replaces it. An empty database yields an
        /// empty collection that is cached like any other.
        /// </summary>
        public IEnumerable<IGroupSessionInfo> Fetch()
        {
            lock (_sessionItemsLock)
            {
                if (_sessionItems == null)
                {
                    var doc = GetGroupInfoFromDb();
                    _sessionItems = doc.Items
                        .Select(sessionItem => new GroupSessionInfo(sessionItem, Altered))
                        .ToList()
                        .AsReadOnly();
                }
                return _sessionItems;
            }
        }

        /// <summary>
        /// Altered has no argument telling which item changed, so every call rescans all live items
        /// against a fresh read of the stored document.
        /// </summary>
        private void Altered()
        {
            ReadOnlyCollection<GroupSessionInfo> items;
            lock (_sessionItemsLock)
            {
                items = _sessionItems;
            }
            // Edits made before the collection exists are not queued.
            if (items == null) return;

            var doc = GetGroupInfoFromDb();
            // Joins stored entries and live items by Number. A live item with no stored entry is
            // not matched, so it is not queued here.
            var src = doc.Items
                .Join(items,
                    d => d.Number,
                    s => s.Number,
                    (d, s) => new { dest = d, source = s });

            src.ToList().ForEach(r =>
            {
                // Lists are compared with != and so by reference. Assigning a different list
                // counts as a change; adding to or removing from the same list instance does not.
                bool hasChanged =
                    r.dest.X != r.source.X
                    || r.dest.Y != r.source.Y
                    || r.dest.Name != r.source.Name
                    || r.dest.Color != r.source.Color
                    || r.dest.MixerPosition != r.source.MixerPosition
                    || r.dest.IsVisible != r.source.IsVisible
                    || r.dest.BellCurves != r.source.BellCurves
                    || r.dest.HighShelfCurve != r.source.HighShelfCurve
                    || r.dest.LowShelfCurves != r.source.LowShelfCurves
                    || r.dest.MasterGain != r.source.MasterGain
                    || r.dest.MasterDelayTime != r.source.MasterDelayTime
                    || r.dest.IsMasterMuted != r.source.IsMasterMuted
                    || r.dest.Members != r.source.Members
                    || r.dest.ProvisionalMembers != r.source.ProvisionalMembers;
                if (hasChanged)
                {
                    ApplyChange(r.source);
                }
            });
        }

        /// <summary>
        /// Takes a snapshot of the item's current values, stamped with the local time. List fields
        /// are shared with the live item, not copied.
        /// </summary>
        private void ApplyChange(GroupSessionInfo groupInfo)
        {
            
            var change = new ChangeItem
            {
                X = groupInfo.X,
                Y = groupInfo.Y,
                LastAccessedOn = System.DateTime.Now,
                Color = groupInfo.Color,
                MixerPosition = groupInfo.MixerPosition,
                Name = groupInfo.Name,
                Number = groupInfo.Number,
                IsVisible = groupInfo.IsVisible,
                BellCurves = groupInfo.BellCurves,
                HighShelfCurve = groupInfo.HighShelfCurve,
                LowShelfCurves = groupInfo.LowShelfCurves,
                MasterGain = groupInfo.MasterGain,
                MasterDelayTime = groupInfo.MasterDelayTime,
                IsMasterMuted = groupInfo.IsMasterMuted,
                Members = groupInfo.Members,
                ProvisionalMembers = groupInfo.ProvisionalMembers
            };

            // Only queues the change. The database write happens later, when the updater calls
            // ApplyChangesToDocument.
            _backgroundSaverLtc.Value.Add(change);
        }

        /// <summary>
        /// Flat snapshot of one group queued for the updater. Number is the key used to merge
        /// changes and to match document entries.
        /// </summary>
        [DebuggerDisplay(@"{Number}  (x,y)=({X}, {Y}), {LastAccessedOn} {Name} {Color} {MixerPosition")]
        public sealed class ChangeItem
        {
            public System.DateTime LastAccessedOn { get; set; }
            public int Number { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public string Name { get; set; }
            public string Color { get; set; }
            public bool IsVisible { get; set; }
            public int MixerPosition { get; set; }
            public List<GroupBellCurveParamsState> BellCurves { get; set; }
            public GroupHighShelfFirCurveParamsState HighShelfCurve { get; set; }
            public List<GroupLowShelfCurveParamsState> LowShelfCurves { get; set; }
            public double? MasterGain { get; set; }
            public double? MasterDelayTime { get; set; }
            public bool? IsMasterMuted { get; set; }
            public List<GroupMemberSessionInfo> Members { get; set; }
            public List<GroupMemberSessionInfo> ProvisionalMembers { get; set; }
        }

        

        // ISessionFileDatabase

        public Daltetia.Cataloguing.SessionDatabaseInformation GetDatabase()
        {
            // Returns null before the first load. Otherwise it hands out the live read-only
            // collection itself, whose runtime type name becomes the Name.
            lock (_sessionItemsLock)
            {
                if (_sessionItems == null) return null;
                return new Daltetia.Cataloguing.SessionDatabaseInformation
                {
                    Data = _sessionItems,
                    Name = _sessionItems.GetType().ToString(),
                    Usage = this.Usage
                };
            }
        }

        /// <summary>
        /// Coerces an intake payload into a typed, indexable group-info collection.
        /// Accepts the live writer collection (a read-only collection of
        /// <see cref="GroupSessionInfo"/>) or a read-only collection or enumerable of
        /// <see cref="GroupSessionInfo"/> or <see cref="LiteDB.BsonDocument"/>, the latter
        /// decoded by the global mapper. Returns false when the payload cannot be
        /// interpreted as group info.
        /// </summary>
        internal static bool TryCoercePayload(System.Collections.IEnumerable items, out ReadOnlyCollection<GroupSessionInfo> result)
        {
            // The live collection type is passed through as is, without copying.
            if (items is ReadOnlyCollection<GroupSessionInfo> typed)
            {
                result = typed;
                return true;
            }

            // Strings are excluded because a string enumerates its characters. A null payload
            // falls through to false. An empty enumerable yields true with an empty collection.
            if (items != null && !(items is string))
            {
                var materialized = new List<GroupSessionInfo>();
                foreach (var obj in items)
                {
                    if (obj is GroupSessionInfo info)
                    {
                        materialized.Add(info);
                    }
                    else if (obj is LiteDB.BsonDocument bson)
                    {
                        // Deserialized with LiteDB's global mapper into a new GroupSessionInfo
                        // object.
                        materialized.Add(LiteDB.BsonMapper.Global.ToObject<GroupSessionInfo>(bson));
                    }
                    else
                    {
                        // A single unrecognised element rejects the whole payload.
                        result = null;
                        return false;
                    }
                }
                result = new ReadOnlyCollection<GroupSessionInfo>(materialized);
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// A payload that cannot be coerced is ignored, with no change and no event. An empty
        /// payload is accepted and clears every group.
        /// </summary>
        void Daltetia.Cataloguing.ISessionFileDatabase.ApplyDatabase(object databaseData)
        {
            if (TryCoercePayload(databaseData as System.Collections.IEnumerable, out var typed))
            {
                ApplyDatabase(typed);
            }
        }

        /// <summary>
        /// Adopts a session state data to refresh internal configuration.
        /// </summary>
        public void ApplyDatabase(IReadOnlyCollection<GroupSessionInfo> groups)
        {
            // A null argument changes nothing and raises no event.
            if (groups != null)
            {
                // Keeps the last entry for each number, with groups in order of first appearance.
                // For example, [#1 A, #2 B, #1 C] becomes [#1 C, #2 B]; the counts 3 and 2 make
                // the message below report 1 duplicate.
                var incoming = groups
                    .GroupBy(i => i.Number)
                    .Select(g => g.Last())
                    .ToList();

                if (incoming.Count != groups.Count)
                {
                    Debug.WriteLine($"{nameof(GroupSessionInfoProvider)}.{nameof(ApplyDatabase)}: " +
                        $"collapsed {groups.Count - incoming.Count} duplicate incoming group number(s).");
                }

                // Fence off the debounced background saver before the database is rewritten,
                // so no pending commit runs against the content replaced below.
                _backgroundSaverLtc.Value.WaitForPendingCommit();

                // Synchronously wipe and replace the database content in memory
                lock (_sessionItemsLock)
                {
                    // Takes _sessionItemsLock first and the database write lock second, with no
                    // timeout. Fetch takes its locks in the same order.
                    _connection.Lock.EnterWriteLock();
                    try
                    {
                        var collection = _connection.Db.GetCollection<AllGroupInfosLiteDb>();

                        // Delete all existing rows in the database synchronously
                        collection.DeleteAll();

                        // Insert the deduplicated set synchronously
                        var allGroups = new AllGroupInfosLiteDb
                        {
                            Items = incoming.Select(s => new GroupSessionInfoConfigItemLiteDb
                            {
                                Number = s.Number,
                                X = s.X,
                                Y = s.Y,
                                Name = s.Name,
                                Color = s.Color,
                                MixerPosition = s.MixerPosition,
                                IsVisible = s.IsVisible,
                                BellCurves = s.BellCurves,
                                HighShelfCurve = s.HighShelfCurve,
                                LowShelfCurves = s.LowShelfCurves,
                                MasterGain = s.MasterGain,
                                MasterDelayTime = s.MasterDelayTime,
                                IsMasterMuted = s.IsMasterMuted,
                                Members = s.Members,
                                ProvisionalMembers = s.ProvisionalMembers,
                                LastAccessedOn = System.DateTime.Now
                            }).ToList()
                        };
                        // Stores all groups as the single document that Fetch and the background
                        // merge read.
                        collection.Insert(allGroups);
                    }
                    finally
                    {
                        _connection.Lock.ExitWriteLock();
                    }

                    // Sync active in-memory collection object if it exists.
                    // If a session is active, the states are recovered synchronously here under lock
                    // so that subsequent reads capture the new states consistently.
                    // Incoming records are resolved by Number so that reattaching existing members
                    // never manufactures, replaces, or removes group identity.
                    if (_sessionItems != null)
                    {
                        // A lookup tolerates duplicate numbers among live items, and each
                        // duplicate is updated below.
                        var byNumber = _sessionItems.ToLookup(s => s.Number);
                        if (byNumber.Any(g => g.Count() > 1))
                        {
                            Debug.WriteLine($"{nameof(GroupSessionInfoProvider)}.{nameof(ApplyDatabase)}: " +
                                "live session items contain duplicate group numbers.");
                        }

                        var adopted = new List<GroupSessionInfo>();
                        foreach (var incomingGroup in incoming)
                        {
                            var adoptedLiveItem = false;
                            // Every live item with this number gets the incoming values. The
                            // database write lock is already released here, while
                            // _sessionItemsLock is still held.
                            foreach (var existing in byNumber[incomingGroup.Number])
                            {
                                adoptedLiveItem = true;
                                // Update in place: existing members and group controls retain a
                                // stable reference, so audio routing survives the reload.
                                existing.X = incomingGroup.X;
                                existing.Y = incomingGroup.Y;
                                existing.Name = incomingGroup.Name;
                                existing.Color = incomingGroup.Color;
                                existing.MixerPosition = incomingGroup.MixerPosition;
                                existing.IsVisible = incomingGroup.IsVisible;
                                existing.BellCurves = incomingGroup.BellCurves;
                                existing.HighShelfCurve = incomingGroup.HighShelfCurve;
                                existing.LowShelfCurves = incomingGroup.LowShelfCurves;
                                existing.MasterGain = incomingGroup.MasterGain;
                                existing.MasterDelayTime = incomingGroup.MasterDelayTime;
                                existing.IsMasterMuted = incomingGroup.IsMasterMuted;
                                existing.Members = incomingGroup.Members;
                                existing.ProvisionalMembers = incomingGroup.ProvisionalMembers;
                            }

                            if (!adoptedLiveItem)
                            {
                                // A new group becomes the one canonical object for its number.
                                adopted.Add(CreateWiredSessionInfo(incomingGroup));
                            }
                        }

                        // A new list is built so any caller still holding the old collection
                        // is not changed under it. Live items whose number is absent from the
                        // incoming set are dropped, as the database no longer holds them.
                        var replacement = _sessionItems.Where(s => incoming.Any(i => i.Number == s.Number)).ToList();
                        // Resulting order: surviving live items in their old order, then new
                        // groups in incoming order.
                        replacement.AddRange(adopted);
                        _sessionItems = replacement.AsReadOnly();
                    }
                    else
                    {
                        // No live session yet, so every incoming group becomes a new wired item.
                        _sessionItems = incoming
                            .Select(incomingGroup => CreateWiredSessionInfo(incomingGroup))
                            .ToList()
                            .AsReadOnly();
                    }
                }

                // Queue structural records only AFTER every live adoption above. The background
                // saver snapshots GroupSessionInfo object graphs; allowing stale snapshots to drain
                // while live members were still being bound to old group objects can serialize a
                // zero-member document (or override a record being adopted) even though neither the
                // incoming database nor the active session contained empty groups.
                foreach (var incomingGroup in incoming)
                {
                    // One ChangeItem per incoming group. When the updater runs, they merge into
                    // the document inserted above.
                    _backgroundSaverLtc.Value.Add(new ChangeItem
                    {
                        X = incomingGroup.X,
                        Y = incomingGroup.Y,
                        Color = incomingGroup.Color,
                        MixerPosition = incomingGroup.MixerPosition,
                        Name = incomingGroup.Name,
                        Number = incomingGroup.Number,
                        IsVisible = incomingGroup.IsVisible,
                        BellCurves = incomingGroup.BellCurves,
                        HighShelfCurve = incomingGroup.HighShelfCurve,
                        LowShelfCurves = incomingGroup.LowShelfCurves,
                        MasterGain = incomingGroup.MasterGain,
                        MasterDelayTime = incomingGroup.MasterDelayTime,
                        IsMasterMuted = incomingGroup.IsMasterMuted,
                        Members = incomingGroup.Members,
                        ProvisionalMembers = incomingGroup.ProvisionalMembers,
                        LastAccessedOn = System.DateTime.Now
                    });
                }

                // Tell an attached live session to re-sync its working copies. Fired once,
                // after every statement above, when _sessionItems reflects the new database.
                SessionDataApplied?.Invoke();
            }
        }

        /// <summary>
        /// Copies the fields into a new config record, including Number but leaving LastAccessedOn
        /// at its default. It then builds a new live item wired to Altered. The result is a
        /// separate object but shares the source's list references.
        /// </summary>
        private GroupSessionInfo CreateWiredSessionInfo(GroupSessionInfo source)
        {
            var configData = new GroupSessionInfoConfigItemLiteDb
            {
                Number = source.Number,
                X = source.X,
                Y = source.Y,
                Name = source.Name,
                Color = source.Color,
                MixerPosition = source.MixerPosition,
                IsVisible = source.IsVisible,
                BellCurves = source.BellCurves,
                HighShelfCurve = source.HighShelfCurve,
                LowShelfCurves = source.LowShelfCurves,
                MasterGain = source.MasterGain,
                MasterDelayTime = source.MasterDelayTime,
                IsMasterMuted = source.IsMasterMuted,
                Members = source.Members,
                ProvisionalMembers = source.ProvisionalMembers
            };
            return new GroupSessionInfo(configData, Altered);
        }

        // Dispose
        // Commits the pending debounced background save and releases the
        // backing lifetime context.
        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        // Force the final pending database changes to be synchronously saved
                        // to disk before disposing the background saver to prevent loss of the last items.
                        _backgroundSaverLtc.Value.Commit();
                    }
                    catch (System.ObjectDisposedException)
                    {
                        // Ignore if already disposed (e.g. on normal application shutdown)
                    }
                    // Disposes the lifetime context, and with it the updater instance it created.
                    _backgroundSaverLtc.Dispose();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
