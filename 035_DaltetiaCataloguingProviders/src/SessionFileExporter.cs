/*
 * Writes a chosen set of session tree items and their device states into a new standalone
 * catalogue database file. Export holds the factory's read lock and recreates the target file. For
 * each requested item it stores a tree document with device lists emptied, then copies the item's
 * device-state documents and stored state files through ExportSessionDevices. Items nested inside
 * a requested folder are not written again at top level, and each device state is written once.
 * All inserts into the export file happen in one transaction that is committed at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LiteDB;
using Daltetia.Cataloguing;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(ISessionFileExporter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionFileExporter : ISessionFileExporter
    {
        private readonly CatalogueDbFactory _catalogueDbFactory;

        [ImportingConstructor]
        public SessionFileExporter(CatalogueDbFactory catalogueDbFactory)
        {
            _catalogueDbFactory = catalogueDbFactory;
        }

        public void Export(string exportFilePath, IEnumerable<SessionTreeItem> sessionTreeItems)
        {
            // Only a read lock is taken because the main database is read, not changed. The
            // importer takes the write lock on the same object, so an import cannot run during an
            // export.
            _catalogueDbFactory.Lock.EnterReadLock();
            try
            {
                // The previous export file and its log companion are removed, so the export starts
                // from an empty database instead of merging into old contents.
                DeleteIfExists(exportFilePath);
                DeleteIfExists(GetLogFilePath(exportFilePath));

                using (var mainDb = _catalogueDbFactory.Open())
                {
                    // This database is not wrapped in using. It is disposed in the finally block
                    // below, so an IOException during dispose cannot replace an exception thrown
                    // by the export itself.
                    var exportDb = _catalogueDbFactory.OpenCreate(exportFilePath);
                    try
                    {
                        var mainSessionCollection = mainDb.GetCollection<SessionTreeItem>("session");
                        var exportSessionCollection = exportDb.GetCollection<SessionTreeItem>("session");

                        var mainDeviceCollection = mainDb.GetCollection<DeviceInfoState>("sessionDevices");
                        var exportDeviceCollection = exportDb.GetCollection<DeviceInfoState>("sessionDevices");

                        // The SessionId index serves the per-session device query in
                        // ExportSessionDevices.
                        mainDeviceCollection.EnsureIndex(d => d.SessionId);
                        mainDeviceCollection.EnsureIndex(d => d.SchemaVersion);
                        exportDeviceCollection.EnsureIndex(d => d.SessionId);
                        exportDeviceCollection.EnsureIndex(d => d.SchemaVersion);

                        exportDb.BeginTrans();

                        var items = sessionTreeItems.ToList();
                        // Holds every id found at any depth below a requested folder; the folder's
                        // own id is not included.
                        var nestedItemIds = new HashSet<Guid>();
                        foreach (var folder in items.OfType<SessionFolder>())
                            CollectNestedItemIds(folder, nestedItemIds);

                        var processedIds = new HashSet<Guid>();
                        var exportedDeviceIds = new HashSet<Guid>();

                        foreach (var item in items)
                        {
                            if (!processedIds.Add(item.Id))
                                continue;

                            // A nested item already travels inside its folder's document, so only
                            // items outside all requested folders get their own top-level
                            // document.
                            if (!nestedItemIds.Contains(item.Id))
                            {
                                // The stored copy in the main database is preferred. The passed-in
                                // object is written only when no stored document has that id.
                                var matches = mainSessionCollection.Find(i => i.Id == item.Id).ToList();
                                if (matches.Count > 0)
                                    exportSessionCollection.InsertBulk(
                                        matches.Select(CloneWithoutInlinedDevices), 5000);
                                else
                                    exportSessionCollection.Insert(CloneWithoutInlinedDevices(item));
                            }

                            // This also runs for nested items. exportedDeviceIds stops a device
                            // reached both through a folder and directly from being inserted
                            // twice.
                            ExportSessionDevices(item, mainDb, exportDb, mainDeviceCollection, exportDeviceCollection,
                                exportedDeviceIds);
                        }

                        exportDb.Commit();
                    }
                    finally
                    {
                        DisposeToleratingLockedLogFile(exportDb);
                    }
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Swallows only an IOException from disposing, so a locked log file does not turn a
        /// finished export into a failure. Any other exception still propagates.
        /// </summary>
        private static void DisposeToleratingLockedLogFile(ILiteDatabase exportDb)
        {
            try
            {
                exportDb.Dispose();
            }
            catch (IOException)
            {
                // A locked log file on dispose is tolerated.
            }
        }

        private static void DeleteIfExists(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Example: "C:\exports\rack.db" gives "C:\exports\rack-log.db". With no directory part,
        /// the file name is combined with an empty string.
        /// </summary>
        private static string GetLogFilePath(string dbFilePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(dbFilePath) ?? string.Empty,
                Path.GetFileNameWithoutExtension(dbFilePath) + "-log" + Path.GetExtension(dbFilePath));
        }

        private static void CollectNestedItemIds(SessionFolder folder, HashSet<Guid> nestedItemIds)
        {
            if (folder.Items == null)
                return;

            foreach (var child in folder.Items)
            {
                nestedItemIds.Add(child.Id);
                if (child is SessionFolder childFolder)
                    CollectNestedItemIds(childFolder, nestedItemIds);
            }
        }

        /// <summary>
        /// Copies device states from the source database to the destination for a session, or for
        /// every session at any depth below a folder. exportedDeviceIds is shared across the whole
        /// export.
        /// </summary>
        private void ExportSessionDevices(
            SessionTreeItem item,
            ILiteDatabase sourceDb,
            ILiteDatabase destDb,
            ILiteCollection<DeviceInfoState> sourceDeviceCollection,
            ILiteCollection<DeviceInfoState> destDeviceCollection,
            HashSet<Guid> exportedDeviceIds)
        {
            if (item is SessionModel session)
            {
                // Raw BSON documents are read so each one is mapped on its own, and a document
                // that fails to map is skipped without aborting the export.
                var deviceDocuments = sourceDeviceCollection.Query()
                    .Where(BsonExpression.Create("SessionId = @0", session.Id))
                    .ToDocuments()
                    .ToList();

                foreach (var doc in deviceDocuments)
                {
                    DeviceInfoState deviceState;
                    try
                    {
                        deviceState = BsonMapper.Global.ToObject<DeviceInfoState>(doc);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // The id is recorded before the schema check, so a skipped newer-schema device
                    // is not tried again later in the same export.
                    if (!exportedDeviceIds.Add(deviceState.Id))
                        continue;

                    // States with a schema version above 1 are left out. Versions 0 and 1 are kept
                    // and written as version 1.
                    if (deviceState.SchemaVersion > 1)
                    {
                        continue;
                    }

                    deviceState.SchemaVersion = 1;
                    destDeviceCollection.Insert(deviceState);

                    if (!string.IsNullOrEmpty(deviceState.DeviceStateFileId))
                    {
                        // The state file is copied under the same id with the filename id plus
                        // ".dat". A referenced id that is missing from file storage is skipped.
                        using (var stream = sourceDb.FileStorage.Exists(deviceState.DeviceStateFileId) ? sourceDb.FileStorage.OpenRead(deviceState.DeviceStateFileId) : null)
                        {
                            if (stream != null)
                            {
                                destDb.FileStorage.Upload(
                                    deviceState.DeviceStateFileId,
                                    deviceState.DeviceStateFileId + ".dat",
                                    stream);
                            }
                        }
                    }
                }
            }
            else if (item is SessionFolder folder && folder.Items != null)
            {
                foreach (var child in folder.Items)
                {
                    ExportSessionDevices(
                        child,
                        sourceDb,
                        destDb,
                        sourceDeviceCollection,
                        destDeviceCollection,
                        exportedDeviceIds);
                }
            }
        }

        /// <summary>
        /// Returns a copy for the export. Sessions get an empty Devices array because device states
        /// go to their own collection, folders are copied with their children cloned recursively,
        /// and any other item type is returned unchanged.
        /// </summary>
        private static SessionTreeItem CloneWithoutInlinedDevices(SessionTreeItem item)
        {
            if (item is SessionModel session)
            {
                var clonedSession = new SessionModel
                {
                    Id = session.Id,
                    Name = session.Name,
                    Created = session.Created,
                    LastEdited = session.LastEdited,
                    CreatedBy = session.CreatedBy,
                    LastEditedBy = session.LastEditedBy,
                    Devices = Array.Empty<DeviceInfoState>(),
                    Screenshots = session.Screenshots,
                    RackLocationNameMap = session.RackLocationNameMap
                };

                // The session's database file data is carried over through the session's own copy
                // method, which the initializer above does not cover.
                clonedSession.CopySessionDatabaseFilesFrom(session);

                return clonedSession;
            }

            if (item is SessionFolder folder)
            {
                var clonedFolder = new SessionFolder
                {
                    Id = folder.Id,
                    Name = folder.Name,
                    IsRootFolder = folder.IsRootFolder,
                    ParentFolderId = folder.ParentFolderId
                };

                if (folder.Items != null)
                {
                    foreach (var child in folder.Items)
                    {
                        clonedFolder.Items.Add(CloneWithoutInlinedDevices(child));
                    }
                }

                return clonedFolder;
            }

            return item;
        }
    }
}
