/*
 * Hands out LiteDB databases for the catalogue through a secure database provider taken from a MEF
 * export factory, and exposes one reader-writer lock for callers to coordinate access.
 * Construction first registers process-wide BSON conversions for uint and ushort, then creates the
 * provider export and fixes the catalogue file path under the given folder. Open targets that
 * catalogue file, while OpenCreate and OpenExisting accept any path. Disposing releases the
 * provider export and the lock.
 */
using System.ComponentModel.Composition;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Authentication;
using System.Security.Principal;
using LiteDB;
using System.Threading;
using Daltetia.Database;
using Daltetia.Data;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(CatalogueDbFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CatalogueDbFactory : IDisposable
    {
        /// <summary>
        /// Volatile so the unlocked first check in ConfigureBsonMapper sees a true written by
        /// another thread inside the lock.
        /// </summary>
        private static volatile bool _mapperConfigured = false;
        private static readonly object _mapperLock = new object();
        private readonly ExportLifetimeContext<ISecureLiteDatabaseProvider> _dbProviderLifeTime;
        private readonly ISecureLiteDatabaseProvider _dbProvider;

        private static void ConfigureBsonMapper()
        {
            if (_mapperConfigured) return;
            lock (_mapperLock)
            {
                // Checked again inside the lock because another thread may have finished
                // registration while this one waited; together the two checks make registration on
                // the global mapper run at most once per process.
                if (_mapperConfigured) return;
                // uint is written as a 64-bit value because its range exceeds Int32 (4,000,000,000
                // would not fit); reads also accept Int32 values.
                LiteDB.BsonMapper.Global.RegisterType<uint>(
                    serialize: val => new LiteDB.BsonValue((long)val),
                    deserialize: bson => bson.IsInt64 ? (uint)bson.AsInt64 : (uint)bson.AsInt32);

                // ushort tops out at 65,535, so Int32 holds it; reads still accept Int64 values.
                LiteDB.BsonMapper.Global.RegisterType<ushort>(
                    serialize: val => new LiteDB.BsonValue((int)val),
                    deserialize: bson => bson.IsInt64 ? (ushort)bson.AsInt64 : (ushort)bson.AsInt32);

                // Set only after both registrations, so the unlocked check can never skip a
                // half-finished setup.
                _mapperConfigured = true;
            }
        }
        /// <summary>
        /// The factory only creates and disposes this lock; taking it is left to callers.
        /// </summary>
        public ReaderWriterLockSlim Lock { get { return _lock; } }
        public string Path { get; }
        public string DbFilePath { get; }
        /// <summary>
        /// Uses the provider's OpenCreate call fixed to DbFilePath; OpenExisting goes to the
        /// provider's Open instead.
        /// </summary>
        public LiteDB.ILiteDatabase Open() => _dbProvider.OpenCreate(DbFilePath);
        public LiteDB.ILiteDatabase OpenCreate(string filePath)
        {
            return _dbProvider.OpenCreate(filePath);
        }
        public LiteDB.ILiteDatabase OpenExisting(string filePath)
        {
            return _dbProvider.Open(filePath);
        }
        readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        internal CatalogueDbFactory(ExportFactory<ISecureLiteDatabaseProvider> dbProvider, string path)
        {
            ConfigureBsonMapper();
            // Each factory owns one provider export; Dispose releases it through this lifetime
            // context.
            _dbProviderLifeTime = dbProvider.CreateExport();
            _dbProvider = _dbProviderLifeTime.Value;
            Path = path;

            // For example, a folder of C:\Data gives C:\Data\cataloguing.db.
            DbFilePath = System.IO.Path.Combine(Path, "cataloguing.db");
        }
        /// <summary>
        /// The importing constructor places the catalogue in a fixed subfolder of the machine-wide
        /// common application data folder.
        /// </summary>
        [ImportingConstructor]
        public CatalogueDbFactory(ExportFactory<ISecureLiteDatabaseProvider> dbProvider) : this(dbProvider,
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Acoustics",
                "System Engineer"))
        {

        }
        /// <summary>
        /// Managed resources are released only when disposing is true, and the flag makes repeated
        /// calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _dbProviderLifeTime?.Dispose();
                    _lock?.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposedValue;
    }
}
