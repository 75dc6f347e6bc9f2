/*
 * Merges a session database file into the main catalogue, inserting or replacing tree items by Id.
 * Version-1 device records and their stored files come along with them. Import takes the factory's
 * write lock and makes every write in one transaction on the main database. The session ids found
 * in the imported trees decide which devices are kept. Before that filter runs,
 * RecoverOrphanSessions adds a placeholder session for each device whose session is missing, so
 * those devices are kept as well.
 */
using LiteDB;
using Daltetia.Cataloguing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace Daltetia.Cataloguing.Providers {
    [Export(typeof(ISessionFileImporter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionFileImporter : ISessionFileImporter {
        private readonly CatalogueDbFactory _catalogueDbFactory;

        [ImportingConstructor]
        public SessionFileImporter(CatalogueDbFactory catalogueDbFactory) {
            _catalogueDbFactory = catalogueDbFactory;
        }

        public void Import(string importFilePath) {
            // The write lock is released in the finally block even if opening, writing or
            // committing throws.
            _catalogueDbFactory.Lock.EnterWriteLock();

            try {
                using (ILiteDatabase mainDbConnection = _catalogueDbFactory.Open())
                using (ILiteDatabase importDbConnection = _catalogueDbFactory.Open(importFilePath)) {
                    var mainSessionCollection = mainDbConnection.GetCollection<SessionTreeItem>("session", BsonAutoId.ObjectId);
                    var importSessionCollection = importDbConnection.GetCollection<SessionTreeItem>("session", BsonAutoId.ObjectId);
                    // Each stored document is handled whole, and nested children are reached only
                    // through folder Items.
                    var topLevelItems = importSessionCollection.FindAll().ToList();

                    var importedSessionIds = new HashSet<Guid>();

                    mainDbConnection.BeginTrans();

                    foreach (SessionTreeItem item in topLevelItems) {
                        var existingItem = mainSessionCollection.FindById(item.Id);

                        if (existingItem == null) {
                            mainSessionCollection.Insert(item);
                            CollectSessionIds(item, importedSessionIds);
                        } else {
                            // An existing item is replaced as a whole by the imported document.
                            mainSessionCollection.Update(item);
                            CollectSessionIds(item, importedSessionIds);
                        }
                    }

                    ILiteCollection<DeviceInfoState> mainDeviceCollection = mainDbConnection.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.ObjectId);
                    ILiteCollection<DeviceInfoState> importDeviceCollection = importDbConnection.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.ObjectId);

                    mainDeviceCollection.EnsureIndex(d => d.SessionId, unique: false);
                    mainDeviceCollection.EnsureIndex(d => d.SchemaVersion, unique: false);

                    // Device records with any SchemaVersion other than 1 are never read from the
                    // file.
                    List<DeviceInfoState> importedDevices = importDeviceCollection
                        .Find(d => d.SchemaVersion == 1)
                        .ToList();

                    // This call must come before the device loop, because it adds orphan ids to
                    // importedSessionIds, and that loop filters on the set.
                    RecoverOrphanSessions(
                        importFilePath,
                        importedDevices,
                        mainSessionCollection,
                        importedSessionIds);

                    foreach (DeviceInfoState device in importedDevices) {
                        // After recovery every non-empty SessionId is in the set. In effect, this
                        // skips only devices whose SessionId is Guid.Empty, unless an imported
                        // session carries that id.
                        if (!importedSessionIds.Contains(device.SessionId)) {
                            continue;
                        }

                        // Matching on the device's own Id means importing the same file again
                        // overwrites records instead of duplicating them.
                        var existing = mainDeviceCollection.FindById(device.Id);

                        if (existing == null) {
                            mainDeviceCollection.Insert(device);
                        } else {
                            mainDeviceCollection.Update(device);
                        }

                        if (!string.IsNullOrEmpty(device.DeviceStateFileId)) {
                            // A missing file-storage entry gives a null stream, and the device
                            // record is then kept without its file.
                            using (Stream fileStream = importDbConnection.FileStorage.Exists(device.DeviceStateFileId) ? importDbConnection.FileStorage.OpenRead(device.DeviceStateFileId) : null) {
                                if (fileStream != null) {
                                    mainDbConnection.FileStorage.Upload(
                                        device.DeviceStateFileId,
                                        device.DeviceStateFileId + ".dat",
                                        fileStream);
                                }
                            }
                        }
                    }

                    // All session, placeholder and device writes reach the main database together
                    // here.
                    mainDbConnection.Commit();
                }
            } finally {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only SessionModel ids are added, at any depth; folder ids are not.
        /// </summary>
        private void CollectSessionIds(SessionTreeItem item, HashSet<Guid> sessionIds) {
            if (item is SessionModel session) {
                sessionIds.Add(session.Id);
            } else if (item is SessionFolder folder && folder.Items != null) {
                foreach (SessionTreeItem child in folder.Items) {
                    CollectSessionIds(child, sessionIds);
                }
            }
        }

        /// <summary>
        /// Any non-empty device SessionId that no imported session carries counts as an orphan. A
        /// placeholder SessionModel is inserted unless some stored item already has that id. In
        /// both cases the id is added to importedSessionIds.
        /// </summary>
        private void RecoverOrphanSessions(string importFilePath,
                                            List<DeviceInfoState> deviceDocuments,
                                            ILiteCollection<SessionTreeItem> mainSessionCollection,
                                            HashSet<Guid> importedSessionIds) {
            var orphanSessionIds = new HashSet<Guid>();

            foreach (DeviceInfoState device in deviceDocuments) {
                if (device.SessionId != Guid.Empty && !importedSessionIds.Contains(device.SessionId)) {
                    orphanSessionIds.Add(device.SessionId);
                }
            }

            if (orphanSessionIds.Count == 0)
                return;

            // Ids of every stored item at any depth are gathered, folders included, so an orphan
            // id that matches a folder gets no extra item.
            var persistedIds = CollectPersistedSessionIds(mainSessionCollection);
            string importFileName = Path.GetFileNameWithoutExtension(importFilePath);
            DateTime now = DateTime.Now;
            int rackIndex = 0;

            // rackIndex counts every orphan, already stored or not, in the set's enumeration
            // order. For example, with three orphans from rack.db where the second one exists, the
            // placeholders are named "rack (1)" and "rack (3)".
            foreach (Guid orphanId in orphanSessionIds) {
                rackIndex++;

                if (!persistedIds.Contains(orphanId)) {
                    string rackName = orphanSessionIds.Count == 1
                        ? importFileName
                        : $"{importFileName} ({rackIndex})";

                    mainSessionCollection.Insert(new SessionModel {
                        Id = orphanId,
                        Name = rackName,
                        Created = now,
                        LastEdited = now,
                        CreatedBy = "Session File Importer",
                        LastEditedBy = "Session File Importer"
                    });
                }

                // The id is added even when no placeholder was inserted, so the device loop keeps
                // these devices.
                importedSessionIds.Add(orphanId);
            }
        }

        private static HashSet<Guid> CollectPersistedSessionIds(ILiteCollection<SessionTreeItem> collection) {
            var ids = new HashSet<Guid>();

            foreach (SessionTreeItem item in collection.FindAll()) {
                CollectAllIds(item, ids);
            }

            return ids;
        }

        /// <summary>
        /// Null entries are skipped, every other item's id is added, and folder children are walked
        /// recursively.
        /// </summary>
        private static void CollectAllIds(SessionTreeItem item, HashSet<Guid> ids) {
            if (item == null)
                return;

            ids.Add(item.Id);

            if (item is SessionFolder folder && folder.Items != null) {
                foreach (SessionTreeItem child in folder.Items) {
                    CollectAllIds(child, ids);
                }
            }
        }
    }
}
