using LiteDB;
using Daltetia.Data;
using Daltetia.IO;
using System;

namespace Daltetia.Cataloguing.Providers;

/// <summary>
/// Represents a device state provider
/// </summary>
internal sealed class DeviceStateLiteDbProvider : IArchiveProvider, IDisposable
{
    /// <summary>
    /// The archive info collection name
    /// </summary>
    public const string ArchiveInfoColName = "ArchiveInfo";

    /// <summary>
    /// Guards Dispose so that a second Close or Dispose does nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Gets the file path
    /// </summary>
    public string FilePath { get; }

    /// <summary>
    /// Gets or sets the db
    /// </summary>
    internal ILiteDatabase DB { get; private set; }

    /// <summary>
    /// Gets the device collection
    /// </summary>
    public ILiteCollection<SessionSourceDeviceInfo> SourceDeviceCollection => DB.GetCollection<SessionSourceDeviceInfo>("SourceDeviceInfo");

    /// <summary>
    /// Gets the resources collection
    /// </summary>
    public ILiteCollection<ArchiveResourceIndexLiteDb> ResourcesCollection => DB.GetCollection<ArchiveResourceIndexLiteDb>("Resources");

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceStateLiteDbProvider" /> class.
    /// </summary>
    /// <param name="db">The database.</param>
    /// <param name="filePath">The file path.</param>
    public DeviceStateLiteDbProvider(ILiteDatabase db, string filePath)
    {
        // The provider takes ownership of the database and disposes it when it is closed.
        DB = db;
        FilePath = filePath;
    }

    /// <summary>
    /// Closes the archive
    /// </summary>
    public void Close() => Dispose();

    /// <summary>
    /// Disposes the object
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            if (DB is not null)
            {
                DB.Dispose();
                // Clearing DB means that, after disposal, reading SourceDeviceCollection or
                // ResourcesCollection fails rather than using a closed database.
                DB = null;
            }

            _disposed = true;
        }
    }
}
