/*
 * Persists a single document holding a list of red-listed network ids, and exposes it through
 * NetworkConnectionSessionInfo objects that report their edits back to this provider. Each edit
 * queues a ChangeItem on a background saver. After a 700 ms delay, the saver writes the newest
 * item under the connection's write lock and raises SessionChanged. Fetch first commits pending
 * items, then reads the document again, so every call returns a new object reflecting saved state.
 * Dispose also commits before disposing the saver.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using LiteDB;
using Daltetia.Database;

namespace Daltetia.Session.Providers
{
    [System.Serializable]
    public sealed class NetworkConnectionSessionInfoLiteDb
    {
        public ObjectId Id { get; set; } = new ObjectId();
        public uint[] NetworkRedList { get; set; } = new uint[0];
    }

    [Export(typeof(INetworkConnectionSessionInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NetworkConnectionSessionInfoProvider : INetworkConnectionSessionInfoProvider, IDisposable
    {
        /// <summary>
        /// A queued copy of the red list. Only the last item in each batch is stored.
        /// </summary>
        public sealed class ChangeItem
        {
            public uint[] NetworkRedList { get; set; } = new uint[0];
        }

        private readonly BackgroundDocumentUpdateProvider<ChangeItem, NetworkConnectionSessionInfoLiteDb> _backgroundSaver;
        private readonly UserCentricConn _connection;

        public EventHandler<INetworkConnectionSessionInfo> SessionChanged { get; set; }

        [ImportingConstructor]
        public NetworkConnectionSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, NetworkConnectionSessionInfoLiteDb> provider)
        {
            _connection = connection;

            provider.Init(
                    fetchDocument: () => GetSessionInfoFromDb(),
                    updateDocument: (changeSet, document) =>
                    {
                        // Each item carries the whole list, so the newest one supersedes the rest
                        // of the batch.
                        var saveRec = changeSet.Last();

                        var updatedDoc = new NetworkConnectionSessionInfoLiteDb()
                        {
                            Id = document.Id,
                            NetworkRedList = saveRec.NetworkRedList
                        };

                        // If the lock is not obtained within 5 seconds, the callback returns
                        // without writing and without raising SessionChanged.
                        if (!_connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                            return;

                        try
                        {
                            _connection.Db.GetCollection<NetworkConnectionSessionInfoLiteDb>().Update(updatedDoc);
                        }
                        finally
                        {
                            _connection.Lock.ExitWriteLock();
                        }

                        SessionChanged?.Invoke(this, new NetworkConnectionSessionInfo(updatedDoc, ApplyChange));
                    },
                    commitDelayMs: 700);

            _backgroundSaver = provider;
        }

        public INetworkConnectionSessionInfo Fetch()
        {
            // Committing first flushes queued edits, so the read below includes them.
            _backgroundSaver.Commit();
            var connection = GetSessionInfoFromDb();

            return new NetworkConnectionSessionInfo(connection, ApplyChange);
        }

        /// <summary>
        /// Uses the write lock because an empty collection gets a new default document inserted and
        /// returned.
        /// </summary>
        private NetworkConnectionSessionInfoLiteDb GetSessionInfoFromDb()
        {
            _connection.Lock.EnterWriteLock();
            try
            {
                var deviceConnectionCollection = _connection.Db.GetCollection<NetworkConnectionSessionInfoLiteDb>();

                var sessionItems = deviceConnectionCollection.FindAll().ToList();

                if (sessionItems.Any())
                    return sessionItems.First();
                else
                {
                    var newItem = new NetworkConnectionSessionInfoLiteDb();
                    deviceConnectionCollection.Insert(newItem);
                    return newItem;
                }
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }

        private void ApplyChange(NetworkConnectionSessionInfo obj)
        {
            // GetNetworkRedList returns a copy, so later edits cannot change the queued item.
            _backgroundSaver.Add(new ChangeItem()
            {
                NetworkRedList = obj.GetNetworkRedList()
            });
        }

        private bool disposedValue;

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Flushes pending edits before the saver is disposed. An
                    // ObjectDisposedException from Commit is ignored so that Dispose still runs.
                    try
                    {
                        _backgroundSaver.Commit();
                    }
                    catch (ObjectDisposedException)
                    { }

                    _backgroundSaver.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// Session view of the red list. Every edit that actually changes the list calls the provider's
    /// callback while the lock is still held.
    /// </summary>
    sealed class NetworkConnectionSessionInfo : INetworkConnectionSessionInfo
    {
        private readonly Action<NetworkConnectionSessionInfo> _altered;

        private uint[] _networkRedList = new uint[0];

        internal NetworkConnectionSessionInfo(NetworkConnectionSessionInfoLiteDb initialValues, Action<NetworkConnectionSessionInfo> altered)
        {
            _altered = altered;

            // A null document yields an empty list instead of failing.
            _networkRedList = initialValues?.NetworkRedList ?? new uint[0];
        }

        public uint[] GetNetworkRedList()
        {
            lock (_networkRedList)
            {
                return _networkRedList.ToArray();
            }
        }

        /// <summary>
        /// Union keeps the existing order, drops duplicates and appends new ids. For example, [1,2]
        /// with [2,3] becomes [1,2,3] and triggers the callback, while [1,2] with [2] stays equal
        /// and triggers nothing.
        /// </summary>
        public void AddNetworksToRedList(uint[] addList)
        {
            lock (_networkRedList)
            {
                var newRedList = _networkRedList.Union(addList).ToArray();
                var hasChanges = !_networkRedList.SequenceEqual(newRedList);

                if (hasChanges)
                {
                    _networkRedList = newRedList;
                    _altered(this);
                }
            }
        }

        /// <summary>
        /// Except also drops duplicates. For example, [1,2,3] minus [2] gives [1,3] and a callback,
        /// while removing an id that is absent leaves the list unchanged and triggers no callback.
        /// </summary>
        public void RemoveNetworksFromRedList(uint[] removeList)
        {
            lock (_networkRedList)
            {
                var newRedList = _networkRedList.Except(removeList).ToArray();
                var hasChanges = !_networkRedList.SequenceEqual(newRedList);

                if (hasChanges)
                {
                    _networkRedList = newRedList;
                    _altered(this);
                }
            }
        }
    }
}
