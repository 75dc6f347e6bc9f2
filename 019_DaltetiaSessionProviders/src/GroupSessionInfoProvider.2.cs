#define BACKGROUND_SAVING
#define OPTIMIZED_CHANGE_DETECTION
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Cataloguing;

#if BACKGROUND_SAVING
using System.Threading;
using System;
using System.Diagnostics;
#endif



namespace Daltetia.Session.Providers
{
    [Export(typeof(IGroupSessionInfoProvider))]
    [Export(typeof(ISessionFileDatabase))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupSessionInfoProvider : IGroupSessionInfoProvider, ISessionFileDatabase, IDisposable
    {
        #region inner class ChangeItem

        [DebuggerDisplay("{Number}  (x,y)=({X}, {Y}), {LastAccessedOn} {Name} {Color} {MixerPosition}")]
        public sealed class ChangeItem
        {
            public DateTime LastAccessedOn { get; set; }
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

        }

        #endregion



        #region fields

        private ReadOnlyCollection<GroupSessionInfo> _sessionItems;
        private bool _isDisposed;
        private readonly UserCentricConn _connection;
        private readonly ExportLifetimeContext<BackgroundDocumentUpdateProvider<ChangeItem, AllGroupInfosLiteDb>> _backgroundSaverLtc;

        #endregion



        #region locks

        private readonly object _sessionItemsLock = new object();

        #endregion



        #region ctor

        [ImportingConstructor]
        public GroupSessionInfoProvider(
            UserCentricConn connection,
            ExportFactory<BackgroundDocumentUpdateProvider<ChangeItem, AllGroupInfosLiteDb>> providerFactory)
        {
            _connection = connection;

            _backgroundSaverLtc = providerFactory.CreateExport();
            _backgroundSaverLtc.Value
                .Init(
                    fetchDoc: FetchDocumentForBackgroundSave,
                    applyChangesTo: ApplyChangesToDocument,
                    msInactiveTimeBeforeApply: 700);
        }

        private AllGroupInfosLiteDb FetchDocumentForBackgroundSave()
        {
            if (_connection?.Db == null)
                return null;
            if (!_connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                return null; // Return null to skip tick if lock is blocked
            try
            {
                return _connection
                    .Db
                    .GetCollection<AllGroupInfosLiteDb>()
                    .FindAll()
                    .FirstOrDefault();
            }
            finally
            {
                _connection.Lock.ExitReadLock();
            }
        }

        private void ApplyChangesToDocument(List<ChangeItem> changeSet, AllGroupInfosLiteDb document)
        {
            if (_connection?.Db == null || document == null)
                return;

            var actual = changeSet
               .AsEnumerable()
               .Reverse()
               .GroupBy(i => i.Number)
               .Select(i => i.First())
               .ToList();


            var existing = (from docItem in document.Items
                            join change in actual on docItem.Number equals change.Number
                            select new { docItem, change });

            var existingNumbers = actual.Select(i => i.Number).Except(existing.Select(i => i.docItem.Number)).ToList();

            foreach (var item in existing)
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
            }

            var actualChangeItems =
                from k in existingNumbers
                join change in actual on k equals change.Number
                select change;

            foreach (var item in actualChangeItems)
            {
                document.Items.Add(
                    new GroupSessionInfoConfigItemLiteDb
                    {
                        LastAccessedOn = item.LastAccessedOn,
                        X = item.X,
                        Y = item.Y,
                        Name = item.Name,
                        Color = item.Color,
                        MixerPosition = item.MixerPosition,
                        IsVisible = item.IsVisible,
                        Number = item.Number,
                        BellCurves = item.BellCurves,
                        HighShelfCurve = item.HighShelfCurve,
                        LowShelfCurves = item.LowShelfCurves
                    });
            }

            if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                throw new TimeoutException("Failed to acquire write lock for GroupSessionInfo database update.");
            try
            {
                _connection
                   .Db
                   .GetCollection<AllGroupInfosLiteDb>()
                   .Update(document);
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }


        public SessionDatabaseUsage Usage
        {
            get { return SessionDatabaseUsage.AllGroupInformation | SessionDatabaseUsage.File; }
        }


        private AllGroupInfosLiteDb GetGroupInfoFromDb()
        {
            _connection.Lock.EnterReadLock();
            try
            {
                return _connection.Db
                  .GetCollection<AllGroupInfosLiteDb>()
                  .FindAll()
                  .FirstOrDefault()
                  ?? new AllGroupInfosLiteDb
                  {
                      Items = new List<GroupSessionInfoConfigItemLiteDb>()
                  };
            }
            finally
            {
                _connection.Lock.ExitReadLock();
            }
        }

        #endregion



        #region IGroupSessionInfoProvider

        public event Action SessionDataApplied;
        #endregion



        #region IGroupInformationProvider

        public IEnumerable<IGroupSessionInfo> Fetch()
        {
            lock (_sessionItemsLock)
            {
                if (_sessionItems == null)
                {

                    var document =
                        GetGroupInfoFromDb();

                    _sessionItems =
                        document.Items
                            .Select(sessionItem => new GroupSessionInfo(sessionItem, Altered))
                            .ToList()
                            .AsReadOnly();
                }

                return _sessionItems;
            }
        }


        private void Altered()
        {
#if OPTIMIZED_CHANGE_DETECTION
            ReadOnlyCollection<GroupSessionInfo> sessionItems;
            lock (_sessionItemsLock)
            {
                sessionItems = _sessionItems;
            }

            if (sessionItems == null)
                return;

            var document = GetGroupInfoFromDb();


            var existing = (from docItem in document.Items
                            join info in sessionItems on docItem.Number equals info.Number
                            select new { dest = docItem, source = info });


            existing
                .ToList()
                .ForEach(
                    r =>
                    {
                        if (r.dest.X == r.source.X
                            && r.dest.Y == r.source.Y
                            && r.dest.Name == r.source.Name
                            && r.dest.Color == r.source.Color
                            && r.dest.MixerPosition == r.source.MixerPosition
                            && r.dest.IsVisible == r.source.IsVisible
                            && r.dest.BellCurves == r.source.BellCurves
                            && r.dest.HighShelfCurve == r.source.HighShelfCurve
                            && r.dest.LowShelfCurves == r.source.LowShelfCurves
                             )
                            return;
                        ApplyChange(r.source);
                    });
#endif
        }

        private void ApplyChange(GroupSessionInfo obj)
        {
            var i = new ChangeItem
            {
                X = obj.X,
                Y = obj.Y,
                LastAccessedOn = DateTime.Now,
                Color = obj.Color,
                MixerPosition = obj.MixerPosition,
                Name = obj.Name,
                Number = obj.Number,
                IsVisible = obj.IsVisible,
                BellCurves = obj.BellCurves,
                HighShelfCurve = obj.HighShelfCurve,
                LowShelfCurves = obj.LowShelfCurves
            };

            _backgroundSaverLtc.Value.Add(i);
        }

        #endregion



        #region ISessionFileDatabase

        public SessionDatabaseInformation GetDatabase()
        {

            lock (_sessionItemsLock)
            {
                if (_sessionItems == null)
                    return null;

                return new SessionDatabaseInformation 
                { 
                    Data = _sessionItems, 
                    Name = _sessionItems.GetType().ToString(),
                    Usage = Usage
                };
            }
        }

        public void ApplyDatabase(object database)
        {
            if (((database as ReadOnlyCollection<GroupSessionInfo>) == null)
                && (database as IEnumerable != null))
            {
                var temp_1 =
                    (database as IEnumerable)
                    .OfType<GroupSessionInfo>()
                    .ToList();
                if (temp_1.Count > 0)
                {
                    database = temp_1.AsReadOnly();
                }
            }

            var newItems = database as ReadOnlyCollection<GroupSessionInfo>;
            if (newItems != null)
            {
                _backgroundSaverLtc.Value.WaitForPendingCommit();

                lock (_sessionItemsLock)
                {
                    // Save grouping settings in database:
                    _connection.Lock.EnterWriteLock();
                    try
                    {
                        var collection = _connection.Db.GetCollection<AllGroupInfosLiteDb>();
                        collection.DeleteAll();
                        collection.Insert(new AllGroupInfosLiteDb
                        {
                            Items = new List<GroupSessionInfoConfigItemLiteDb>()
                        });
                    }
                    finally
                    {
                        _connection.Lock.ExitWriteLock();
                    }

                    if (_sessionItems != null)
                    {

                        var existingDict = _sessionItems.ToDictionary(s => s.Number);
                        var toAdd = new List<GroupSessionInfo>();

                        foreach (var param in newItems)
                        {
                            if (existingDict.TryGetValue(param.Number, out var existing))
                            {
                                // Update existing item in-place
                                existing.X = param.X;
                                existing.Y = param.Y;
                                existing.Name = param.Name;
                                existing.Color = param.Color;
                                existing.MixerPosition = param.MixerPosition;
                                existing.IsVisible = param.IsVisible;
                                existing.BellCurves = param.BellCurves;
                                existing.HighShelfCurve = param.HighShelfCurve;
                                existing.LowShelfCurves = param.LowShelfCurves;
                            }
                            else
                            {
                                toAdd.Add(CreateWiredSessionInfo(param));
                            }
                        }

                        var newList = _sessionItems.Where(s => newItems.Any(p => p.Number == s.Number)).ToList();
                        newList.AddRange(toAdd);
                        _sessionItems = newList.AsReadOnly();
                    }
                    else
                    {
                        _sessionItems = newItems.Select(CreateWiredSessionInfo).ToList().AsReadOnly();
                    }
                }

                foreach (var param in newItems)
                {
                    _backgroundSaverLtc.Value.Add(
                        new ChangeItem
                        {
                            X = param.X,
                            Y = param.Y,
                            Color = param.Color,
                            MixerPosition = param.MixerPosition,
                            Name = param.Name,
                            Number = param.Number,
                            IsVisible = param.IsVisible,
                            BellCurves = param.BellCurves,
                            HighShelfCurve = param.HighShelfCurve,
                            LowShelfCurves = param.LowShelfCurves,
                            LastAccessedOn = DateTime.Now,
                        });
                }

                SessionDataApplied?.Invoke();
            }
        }

        private GroupSessionInfo CreateWiredSessionInfo(GroupSessionInfo source)
        {
            var dbItem = new GroupSessionInfoConfigItemLiteDb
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
                LowShelfCurves = source.LowShelfCurves
            };
            return new GroupSessionInfo(dbItem, Altered);
        }

        #endregion


        #region IDisposable

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Commit final state
                    try
                    {
                        _backgroundSaverLtc.Value.Commit();
                    }
                    catch (ObjectDisposedException)
                    {
                        // Suppress exceptions if the DB layer was already cleaned up/disposed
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

        #endregion
    }
}
