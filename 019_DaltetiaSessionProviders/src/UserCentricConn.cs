/*
 * Holds the one shared session database connection: the opened LiteDB database, its file, its info
 * record and a reader-writer lock. Providers take that lock around database access. Start must run
 * before Db is used.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LiteDB;

namespace Daltetia.Session.Providers
{
    [Export(typeof(UserCentricConn))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DebuggerDisplay("Session DB ({Info.SerialNo})")]
    sealed internal class UserCentricConn : System.IDisposable
    {
        volatile bool _disposed;
        /// <summary>
        /// Providers enter the read lock for queries and the write lock for changes around Db
        /// calls.
        /// </summary>
        public ReaderWriterLockSlim Lock { get; }
        public ILiteDatabase Db { get; private set; }

        public bool IsDisposed => _disposed;
        /// <summary>
        /// Looks up the collection by explicit name, with ObjectId auto ids, each time this
        /// property is read.
        /// </summary>
        public ILiteCollection<UserVirtualDeviceSelectionStateLiteDb> UserVirtualDeviceSelectionState
            => Db.GetCollection<UserVirtualDeviceSelectionStateLiteDb>("UserVirtualDeviceSelectionState",
                    BsonAutoId.ObjectId);
        
        public DbInfo Info { get; internal set; }

        public void Start(FileInfo fileInfo, ILiteDatabase db)
        {
            Db = db;

            FileInfo = fileInfo;
        }


        internal FileInfo FileInfo { get; private set; }

        public UserCentricConn()
        {
            this.Lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// The flag turns repeat calls into no-ops. The database is disposed on both paths, but the
        /// lock only when disposing is true, which is the call from Dispose().
        /// </summary>
        public void Dispose(bool disposing)
        {
            if(_disposed)
                return;

            _disposed = true;

            Db?.Dispose();

            if(disposing)
            {
                Lock.Dispose();
            }

        }

        ~UserCentricConn()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
