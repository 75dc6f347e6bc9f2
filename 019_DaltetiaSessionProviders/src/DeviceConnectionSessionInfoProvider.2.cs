/*
 * Keeps one stored document per database holding device green, amber and red lists and a default
 * connection mode, and hands callers a live session object built from it. Edits on that object
 * call ApplyChange, which queues a ChangeItem on a background saver. After a 700 ms debounce by
 * default, the saver writes the last queued item over the document under the connection's write
 * lock and raises SessionChanged with a fresh session object. Fetch reads the document once,
 * lazily, and returns the same object on every later call.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using LiteDB;
using Daltetia.Database;

namespace Daltetia.Session.Providers
{
    /// <summary>
    /// Stored document shape: empty lists and Red mode until a change is saved.
    /// </summary>
    [System.Serializable]
    public sealed class DeviceConnectionSessionInfoLiteDb
    {
        public ObjectId Id { get; set; } = new ObjectId();
        public uint[] DeviceGreenList { get; set; } = new uint[0];
        public uint[] DeviceAmberList { get; set; } = new uint[0];
        public uint[] DeviceRedList { get; set; } = new uint[0];
        public DefaultConnectionMode ConnectionMode { get; set; } = DefaultConnectionMode.Red;
    }

    [Export(typeof(IDeviceConnectionSessionInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DeviceConnectionSessionInfoProvider : IDeviceConnectionSessionInfoProvider, IDisposable
    {
        /// <summary>
        /// Queued copy of a session's state. Only the newest item in a batch reaches the database.
        /// </summary>
        public sealed class ChangeItem
        {
            public uint[] DeviceGreenList { get; set; } = new uint[0];
            public uint[] DeviceAmberList { get; set; } = new uint[0];
            public uint[] DeviceRedList { get; set; } = new uint[0];
            public DefaultConnectionMode ConnectionMode { get; set; } = DefaultConnectionMode.Red;
        }

        private readonly BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> _backgroundSaver;
        private readonly UserCentricConn _connection;
        private readonly Lazy<IDeviceConnectionSessionInfo> _connectionLazy;
        /// <summary>
        /// Serialises snapshot-and-enqueue so queued items keep the order in which their snapshots
        /// were taken.
        /// </summary>
        private readonly object _applyChangeLock = new object();

        /// <summary>
        /// Raised after a save, outside the database lock, with a new session object wrapping the
        /// saved document.
        /// </summary>
        public EventHandler<IDeviceConnectionSessionInfo> SessionChanged { get; set; }

        [ImportingConstructor]
        public DeviceConnectionSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> provider) :
            this(connection, provider, 700)
        {
        }

        /// <summary>
        /// commitDelayMs sets the debounce interval, and the importing constructor passes 700.
        /// </summary>
        public DeviceConnectionSessionInfoProvider(UserCentricConn connection, BackgroundDocumentUpdateProvider<ChangeItem, DeviceConnectionSessionInfoLiteDb> provider, int commitDelayMs)
        {
            _connection = connection;
            // The thread-safe Lazy runs CreateConnection once, even when several threads call
            // Fetch at the same time.
            _connectionLazy = new Lazy<IDeviceConnectionSessionInfo>(CreateConnection, true);
            
            provider.Init(
                    getInitialDocument: () => GetSessionInfoFromDb(),
                    onUpdate: (changeSet, document) =>
                    {
                        // The items are full snapshots, so the last one alone holds the final
                        // state. Earlier items in the batch are discarded.
                        var saveRec = changeSet.Last();

                        // Keeping the existing Id makes Update replace the stored document instead
                        // of adding a second one.
                        var updatedDoc = new DeviceConnectionSessionInfoLiteDb()
                        {
                            Id = document.Id,
                            DeviceGreenList = saveRec.DeviceGreenList,
                            DeviceAmberList = saveRec.DeviceAmberList,
                            DeviceRedList = saveRec.DeviceRedList,
                            ConnectionMode = saveRec.ConnectionMode
                        };

                        try
                        {
                            _connection.Lock.EnterWriteLock();
                            
                            _connection.Db.GetCollection<DeviceConnectionSessionInfoLiteDb>().Update(updatedDoc);
                        }
                        finally
                        {
                            _connection.Lock.ExitWriteLock();
                        }

                        SessionChanged?.Invoke(this, new DeviceConnectionSessionInfo(updatedDoc, ApplyChange));
                    },
                    debounceTimerIntervalMs: commitDelayMs);

            _backgroundSaver = provider;
        }

        private bool disposedValue = false;


        public IDeviceConnectionSessionInfo Fetch()
        {
            return _connectionLazy.Value;
        }

        private IDeviceConnectionSessionInfo CreateConnection()
        {
            var connection = GetSessionInfoFromDb();

            return new DeviceConnectionSessionInfo(connection, ApplyChange);
        }

        /// <summary>
        /// Takes the write lock rather than a read lock because an empty collection gets a default
        /// document inserted. When several documents exist, the first one returned is used.
        /// </summary>
        private DeviceConnectionSessionInfoLiteDb GetSessionInfoFromDb()
        {

            _connection.Lock.EnterWriteLock();
            try
            {
                var deviceConnectionCollection = _connection.Db.GetCollection<DeviceConnectionSessionInfoLiteDb>();

                var sessionItems = deviceConnectionCollection.FindAll().ToList();

                if (sessionItems.Any())
                    return sessionItems.First();
                else
                {
                    var newItem = new DeviceConnectionSessionInfoLiteDb();
                    deviceConnectionCollection.Insert(newItem);
                    return newItem;
                }
            }
            finally
            {
                _connection.Lock.ExitWriteLock();
            }
        }

        private void ApplyChange(DeviceConnectionSessionInfo obj)
        {
            lock (_applyChangeLock)
            {
                // The snapshot is taken under the lock so that the queued item matches the
                // object's state at this call.
                var snapshot = obj.GetSnapshot();

                _backgroundSaver.Add(new ChangeItem()
                {
                    DeviceGreenList = snapshot.GreenList,
                    DeviceAmberList = snapshot.AmberList,
                    DeviceRedList = snapshot.RedList,
                    ConnectionMode = snapshot.ConnectionMode
                });
            }
        }

        /// <summary>
        /// Disposes the saver once. Repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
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
}
