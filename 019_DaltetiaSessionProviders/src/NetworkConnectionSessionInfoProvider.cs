/*
 * Loads and saves the session's network red list and hands out objects that edit it. Fetch first
 * flushes queued writes, then reads the first stored document or inserts an empty one, and wraps
 * it. Each edit on a wrapper queues a ChangeItem through ApplyChange. With a write interval of 700
 * ms, the background updater writes the last queued list over the stored document and raises
 * SessionChanged with a new wrapper around the written values.
 */
namespace Daltetia.Session.Providers
{
    using Session;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(INetworkConnectionSessionInfoProvider)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NetworkConnectionSessionInfoProvider : INetworkConnectionSessionInfoProvider, IDisposable
    {
        [ImportingConstructor]
        public NetworkConnectionSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, NetworkConnectionSessionInfoLiteDb> provider)
        {
            _connection = connection;

            provider.Init(
                pullFromFile: () =>
                {
                    var db = connection?.Db;
                    // A missing or disposed connection yields null instead of an exception.
                    if (db == null || connection.IsDisposed)
                        return null;

                    try
                    {
                        // LiteDb adds a lock for every process. It is a process wide lock on the data.
                        // If we try to open the file we get3 a stream not availble error. the usered centric
                        // snag is that we cant reopen the users file - it might be locked, might be a network stream
                        // etc.
                        // But to avoid holding up the user and timing out the requestor we add our own lock that can
                        // timeout. Like USB or net streams etc.
                        if (!connection.Lock.TryEnterReadLock(TimeSpan.FromSeconds(5)))
                            return null;

                        try
                        {
                            var t = db.GetCollection<NetworkConnectionSessionInfoLiteDb>().FindAll().FirstOrDefault();
                            return t;
                        }
                        finally
                        {
                            connection.Lock.ExitReadLock();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        return null;
                    }
                },
                applyToFile: (changeSet, document) =>
                {
                    var db = connection?.Db;
                    if (db == null || connection.IsDisposed)
                        return;

                    // Each change item holds a full copy of the list, so only the last one in the
                    // set is needed.
                    var changeItem = changeSet.Last();

                    // Keeps the stored document's Id so that Update replaces that record. Update
                    // only changes an existing document, which GetSessionInfoFromDb inserts when
                    // none exists.
                    var newDoc = new NetworkConnectionSessionInfoLiteDb
                    {
                        Id = document.Id,
                        NetworkRedList = changeItem.NetworkRedList
                    };

                    // Unlike the read path, a write-lock timeout here throws TimeoutException
                    // instead of returning, so the failure reaches the background updater.
                    try
                    {
                        // Allow up to 5 seconds for another user or app task to free the socket.
                        if (!connection.Lock.TryEnterWriteLock(TimeSpan.FromSeconds(5)))
                            throw new TimeoutException("Failed to acquire write lock for NetworkConnectionSessionInfo database update.");

                        try
                        {
                            db.GetCollection<NetworkConnectionSessionInfoLiteDb>().Update(newDoc);
                        }
                        finally
                        {
                            connection.Lock.ExitWriteLock();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // A connection disposed during the write ends the update without raising
                        // SessionChanged.
                        return;
                    }

                    // Copies the handler to a local so that a subscriber removed between the check
                    // and the call cannot cause a null invocation.
                    var sc = SessionChanged;
                    if (sc == null)
                        return;

                    // Listeners get a new wrapper whose edits queue through ApplyChange like any
                    // other.
                    sc(this, new NetworkConnectionSessionInfo(newDoc, ApplyChange));
                },
                writeInterval: 700);

            // The updater is imported directly rather than through a factory, and this provider
            // commits and disposes it.
            _backgroundSaver = provider;
        }


        public INetworkConnectionSessionInfo Fetch()
        {
            // Flushing first makes the read include changes still waiting in the queue.
            _backgroundSaver.Commit();
            var rl = GetSessionInfoFromDb();
            return new NetworkConnectionSessionInfo(rl, ApplyChange);
        }


        private NetworkConnectionSessionInfoLiteDb GetSessionInfoFromDb()
        {
            // Takes the write lock, without a timeout, because this method may insert a new
            // document.
            _connection.Lock.EnterWriteLock();
            try
            {
                var coll = _connection.Db.GetCollection<NetworkConnectionSessionInfoLiteDb>();

                var network = coll.FindAll().ToList();
                if (network.Any())
                    return network.First();

                var result = new NetworkConnectionSessionInfoLiteDb();
                coll.Insert(result);
                return result;
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }


        private void ApplyChange(NetworkConnectionSessionInfo obj)
        {
            // Queues the wrapper's current list, which GetNetworkRedList returns as a new array.
            _backgroundSaver.Add(new ChangeItem
            {
                NetworkRedList = obj.GetNetworkRedList()
            });
        }


        public sealed class ChangeItem
        {
            public uint[] NetworkRedList { get; set; } = new uint[0];
        }


        public event EventHandler<INetworkConnectionSessionInfo> SessionChanged;



        #region IDisposable Support

        private readonly BackgroundDocumentUpdateProvider<ChangeItem, NetworkConnectionSessionInfoLiteDb> _backgroundSaver;
        private readonly UserCentricConn _connection;
        private bool disposedValue = false;

        /// <summary>
        /// Flushes pending writes before disposing the updater. An ObjectDisposedException from the
        /// commit is ignored so that disposal still completes, and disposedValue makes this run
        /// only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        _backgroundSaver.Commit();
                    }
                    catch (ObjectDisposedException)
                    {
                        //well done it was commited
                    }
                    _backgroundSaver.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
