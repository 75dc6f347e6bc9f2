/*
 * Wraps an already opened LiteDB database and its file path for an archive, exposing typed
 * collections for source device records and resource indexes. The provider owns the database:
 * Close and Dispose both dispose it once and clear the reference.
 */
using LiteDB;
using System;
using System.ComponentModel.Composition;
using Daltetia.IO;


namespace Daltetia.Cataloguing.Providers
{
    sealed class DeviceStateLiteDbProvider : IArchiveProvider, IDisposable
    {
        public const string ArchiveInfoColName = "ArchiveInfo";
        private bool _disposed = false;
        public string FilePath { get; }
        internal ILiteDatabase DB { get; private set; }
        /// <summary>
        /// Each get calls GetCollection again with ObjectId auto ids; after Close or Dispose, DB is
        /// null, so these getters must not be used then.
        /// </summary>
        public ILiteCollection<SessionSourceDeviceInfo> SourceDeviceCollection
        {
            get { return DB.GetCollection<SessionSourceDeviceInfo>("SourceDeviceInfo", BsonAutoId.ObjectId); }
        }
        public ILiteCollection<ArchiveResourceIndexLiteDb> ResourcesCollection
        {
            get { return DB.GetCollection<ArchiveResourceIndexLiteDb>("Resources", BsonAutoId.ObjectId); }
        }
        public DeviceStateLiteDbProvider(ILiteDatabase db, string filePath)
        {
            DB = db;
            FilePath = filePath;
        }
        public void Close()
        {
            this.Dispose();
        }

        #region IDisposable
        /// <summary>
        /// The _disposed flag makes repeated Close or Dispose calls do nothing after the first.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (DB != null)
                {
                    DB.Dispose();
                    DB = null;
                }
                _disposed = true;
            }
        }
        #endregion
    }
}
