/*
 * Copies chosen session tree items from the main catalogue database into a separate database file,
 * together with the device records and stored device files of every session they contain. Export
 * holds the factory's read lock and writes the whole export inside one transaction on the file.
 * ExportSessionDevices then walks each item's folders down to its sessions.
 */
using LiteDB;
using Daltetia.Cataloguing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace Daltetia.Cataloguing.Providers {
    [Export(typeof(ISessionFileExporter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionFileExporter : ISessionFileExporter {
        private readonly CatalogueDbFactory _catalogueDbFactory;

        [ImportingConstructor]
        public SessionFileExporter(CatalogueDbFactory catalogueDbFactory) {
            _catalogueDbFactory = catalogueDbFactory;
        }

        /// <summary>
        /// Each item is looked up by Id in the main database, and the stored document is exported
        /// in place of the passed object. An empty sequence yields a file with no sessions or
        /// devices.
        /// </summary>
        public void Export(string exportFilePath, IEnumerable<SessionTreeItem> sessionTreeItems) {
            // The lock is released in the finally block, so a failure while opening or writing
            // never leaves it held.
            _catalogueDbFactory.Lock.EnterReadLock();

            try {
                using (ILiteDatabase mainDbConnection = _catalogueDbFactory.Open())
                using (ILiteDatabase exportDbConnection = _catalogueDbFactory.Open(exportFilePath)) {
                    // Both databases use the same collection names and ObjectId auto-ids, so the
                    // file has the layout that the importer reads back.
                    var mainSessionCollection = mainDbConnection.GetCollection<SessionTreeItem>("session", BsonAutoId.ObjectId);
                    var exportSessionCollection = exportDbConnection.GetCollection<SessionTreeItem>("session", BsonAutoId.ObjectId);
                    var mainDeviceCollection = mainDbConnection.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.ObjectId);
                    var exportDeviceCollection = exportDbConnection.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.ObjectId);

                    // These indexes serve the SessionId and SchemaVersion queries in
                    // ExportSessionDevices.
                    mainDeviceCollection.EnsureIndex(d => d.SessionId, unique: false);
                    mainDeviceCollection.EnsureIndex(d => d.SchemaVersion, unique: false);
                    exportDeviceCollection.EnsureIndex(d => d.SessionId, unique: false);
                    exportDeviceCollection.EnsureIndex(d => d.SchemaVersion, unique: false);

                    // The transaction covers the export database only, and Commit runs after every
                    // item and its devices are copied.
                    exportDbConnection.BeginTrans();
                    foreach (SessionTreeItem item in sessionTreeItems) {
                        var existingItems = mainSessionCollection
                            .Find(i => i.Id == item.Id)
                            .ToList();

                        // When nothing is stored under the id, the in-memory item is written
                        // instead, with its inlined devices stripped.
                        if (existingItems.Count > 0)
                            exportSessionCollection.InsertBulk(existingItems);
                        else
                            exportSessionCollection.Insert(CloneWithoutInlinedDevices(item));
                        ExportSessionDevices(item, mainDbConnection, exportDbConnection, mainDeviceCollection, exportDeviceCollection);
                    }
                    exportDbConnection.Commit();
                }
            } finally {
                _catalogueDbFactory.Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Recurses through folder Items to each SessionModel and copies its version-1 device
        /// records and their file-storage entries.
        /// </summary>
        private void ExportSessionDevices(SessionTreeItem item,
                                          ILiteDatabase sourceDb,
                                          ILiteDatabase destDb,
                                          ILiteCollection<DeviceInfoState> sourceDeviceCollection,
                                          ILiteCollection<DeviceInfoState> destDeviceCollection) {
            if (item is SessionModel session) {
                // A session whose devices are already in the destination is skipped. A session
                // reached twice, for example listed alone and inside an exported folder, does not
                // get its devices inserted again.
                if (destDeviceCollection.Exists(d => d.SessionId == session.Id))
                    return;

                var devices = sourceDeviceCollection
                    .Find(d => d.SessionId == session.Id && d.SchemaVersion == 1)
                    .ToList();

                foreach (DeviceInfoState device in devices) {
                    destDeviceCollection.Insert(device);

                    if (!string.IsNullOrEmpty(device.DeviceStateFileId)) {
                        // The stream is null when the file id is absent from source storage. The
                        // device record is still exported, just without its file.
                        using (Stream fileStream = sourceDb.FileStorage.Exists(device.DeviceStateFileId) ? sourceDb.FileStorage.OpenRead(device.DeviceStateFileId) : null) {
                            if (fileStream != null) {
                                // Keeping the same id means the exported device record still
                                // points at its file.
                                destDb.FileStorage.Upload(device.DeviceStateFileId, device.DeviceStateFileId + ".dat", fileStream);
                            }
                        }
                    }
                }
            } else if (item is SessionFolder folder && folder.Items != null) {
                foreach (SessionTreeItem child in folder.Items) {
                    ExportSessionDevices(child, sourceDb, destDb, sourceDeviceCollection, destDeviceCollection);
                }
            }
        }

        /// <summary>
        /// Sessions are rebuilt with an empty Devices array, because device records travel in the
        /// separate sessionDevices collection. Folders are rebuilt with each child cloned
        /// recursively. Other fields are assigned, so collections such as Screenshots are shared
        /// with the original. Any other item type is returned unchanged.
        /// </summary>
        private static SessionTreeItem CloneWithoutInlinedDevices(SessionTreeItem item) {
            if (item is SessionModel session) {
                return new SessionModel {
                    Id = session.Id,
                    Name = session.Name,
                    Created = session.Created,
                    LastEdited = session.LastEdited,
                    CreatedBy = session.CreatedBy,
                    LastEditedBy = session.LastEditedBy,
                    SessionDatabaseFiles = session.SessionDatabaseFiles,
                    Devices = Array.Empty<DeviceInfoState>(),
                    Screenshots = session.Screenshots,
                    RackLocationNameMap = session.RackLocationNameMap
                };
            }

            if (item is SessionFolder folder) {
                var clone = new SessionFolder {
                    Id = folder.Id,
                    Name = folder.Name,
                    IsRootFolder = folder.IsRootFolder,
                    ParentFolderId = folder.ParentFolderId
                };

                if (folder.Items != null) {
                    foreach (SessionTreeItem child in folder.Items) {
                        clone.Items.Add(CloneWithoutInlinedDevices(child));
                    }
                }

                return clone;
            }

            return item;
        }
    }
}
