/*
 * Merges a session file produced by the exporter into the main catalogue database. Import holds
 * the write lock and upserts the file's top-level tree items by id. It then loads the file's
 * device states and creates placeholder sessions for states whose session is missing from the
 * imported tree. Finally it upserts each device state whose session is now known, along with its
 * stored state file. All writes to the main database happen in one transaction, and standalone
 * copies of items that the file also nests in a folder are skipped and reported after the commit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using CountlyAnalytics;
using LiteDB;
using Daltetia.Cataloguing;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(ISessionFileImporter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class SessionFileImporter : ISessionFileImporter
    {
        private readonly CatalogueDbFactory _catalogueDbFactory;

        [ImportingConstructor]
        public SessionFileImporter(CatalogueDbFactory catalogueDbFactory)
        {
            _catalogueDbFactory = catalogueDbFactory;
        }

        public void Import(string importFilePath)
        {
            // The write lock keeps exports and other imports on the same factory out for the whole
            // merge.
            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var mainDb = _catalogueDbFactory.Open())
                using (var importDb = _catalogueDbFactory.OpenExisting(importFilePath))
                {
                    // Import sessions
                    var mainSessionCollection = mainDb.GetCollection<SessionTreeItem>("session");
                    var importSessionCollection = importDb.GetCollection<SessionTreeItem>("session");
                    var importedItems = importSessionCollection.FindAll().ToList();

                    // Collect IDs of all items found within folders so we can exclude
                    // duplicate standalone entries during top-level import
                    var nestedItemIds = new HashSet<Guid>();
                    // Only descendants are collected, not the top-level folders themselves, so a
                    // folder is never skipped because of its own id.
                    foreach (var item in importedItems)
                        if (item is SessionFolder folder && folder.Items != null)
                            foreach (var child in folder.Items)
                                CollectAllIds(child, nestedItemIds);

                    var importedSessionIds = new HashSet<Guid>();
                    var skippedLegacyDuplicates = new List<Guid>();

                    mainDb.BeginTrans();

                    foreach (var item in importedItems)
                    {
                        // Such an item is already imported as part of its folder; inserting it
                        // again would create a second top-level copy.
                        if (nestedItemIds.Contains(item.Id))
                        {
                            skippedLegacyDuplicates.Add(item.Id);
                            continue;
                        }

                        // Changes the item before it is stored, including every session at any
                        // depth inside a folder.
                        SplitSessionDatabaseFiles(item);

                        // Insert and update both record the item's session ids, so the device
                        // states of a session being replaced are still imported.
                        var existing = mainSessionCollection.FindById(item.Id);
                        if (existing == null)
                        {
                            mainSessionCollection.Insert(item);
                            CollectSessionIds(item, importedSessionIds);
                        }
                        else
                        {
                            mainSessionCollection.Update(item);
                            CollectSessionIds(item, importedSessionIds);
                        }
                    }

                    // Import device states
                    var mainDeviceCollection = mainDb.GetCollection<DeviceInfoState>("sessionDevices");
                    var importDeviceCollection = importDb.GetCollection<DeviceInfoState>("sessionDevices");
                    mainDeviceCollection.EnsureIndex(d => d.SessionId);
                    mainDeviceCollection.EnsureIndex(d => d.SchemaVersion);
                    var importDeviceDocuments = new List<DeviceInfoState>();
                    // Documents that fail to map are skipped, and so are states with a schema
                    // version above 1.
                    foreach (var doc in importDeviceCollection.Query().ToDocuments())
                    {
                        try
                        {
                            var d2 = BsonMapper.Global.ToObject<DeviceInfoState>(doc);
                            if (d2.SchemaVersion <= 1)
                                importDeviceDocuments.Add(d2);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    // This must run before the device loop because it adds the recovered session
                    // ids that the loop filters on.
                    RecoverOrphanSessions(importFilePath, importDeviceDocuments, mainSessionCollection,
                        importedSessionIds);

                    foreach (var deviceState in importDeviceDocuments)
                    {
                        // Device states whose session was neither imported nor recovered are
                        // dropped. States with an empty session id are never recovered, so they
                        // are dropped too.
                        if (!importedSessionIds.Contains(deviceState.SessionId))
                            continue;

                        // Versions 0 and 1 are both stored as 1.
                        deviceState.SchemaVersion = 1;
                        var existingDevice = mainDeviceCollection.FindById(deviceState.Id);
                        if (existingDevice == null)
                        {
                            mainDeviceCollection.Insert(deviceState);
                        }
                        else
                        {
                            mainDeviceCollection.Update(deviceState);
                        }

                        if (!string.IsNullOrEmpty(deviceState.DeviceStateFileId))
                        {
                            // The state file keeps its id and is named id plus ".dat". A
                            // referenced id missing from the import file's storage is skipped.
                            using (var stream = importDb.FileStorage.Exists(deviceState.DeviceStateFileId) ? importDb.FileStorage.OpenRead(deviceState.DeviceStateFileId) : null)
                            {
                                if (stream != null)
                                {
                                    mainDb.FileStorage.Upload(
                                        deviceState.DeviceStateFileId,
                                        deviceState.DeviceStateFileId + ".dat",
                                        stream);
                                }
                            }
                        }
                    }

                    mainDb.Commit();

                    // Reported only after a successful commit; an exception thrown earlier leaves
                    // the duplicates unreported.
                    if (skippedLegacyDuplicates.Count > 0)
                        ReportLegacyDuplicates(importFilePath, skippedLegacyDuplicates);
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        private static void ReportLegacyDuplicates(string importFilePath, List<Guid> duplicateIds)
        {
            CrashLogger.LogException(
                new InvalidOperationException(
                    "Import file contains standalone copies of folder-nested items"),
                new Dictionary<string, string>
                {
                    { "File", Path.GetFileName(importFilePath) },
                    { "DuplicateCount", duplicateIds.Count.ToString() },
                    { "DuplicateIds", string.Join(", ", duplicateIds) }
                });
        }

        /// <summary>
        /// Collects only session ids, recursing through folders; folder ids themselves are not
        /// added.
        /// </summary>
        private void CollectSessionIds(SessionTreeItem item, HashSet<Guid> sessionIds)
        {
            if (item is SessionModel session)
            {
                sessionIds.Add(session.Id);
            }
            else if (item is SessionFolder folder && folder.Items != null)
            {
                foreach (var child in folder.Items)
                {
                    CollectSessionIds(child, sessionIds);
                }
            }
        }

        /// <summary>
        /// Gives device states whose session is missing from the imported tree a session to belong
        /// to. Each distinct non-empty orphan id gets a new SessionModel named after the import
        /// file, unless that id already exists anywhere in the main tree. In both cases the id is
        /// added to importedSessionIds so its device states are imported.
        /// </summary>
        private void RecoverOrphanSessions(
            string importFilePath,
            List<DeviceInfoState> deviceDocuments,
            ILiteCollection<SessionTreeItem> mainSessionCollection,
            HashSet<Guid> importedSessionIds)
        {
            var orphanSessionIds = new HashSet<Guid>();
            foreach (var deviceState in deviceDocuments)
            {
                if (deviceState.SessionId != Guid.Empty && !importedSessionIds.Contains(deviceState.SessionId))
                {
                    orphanSessionIds.Add(deviceState.SessionId);
                }
            }

            if (orphanSessionIds.Count == 0)
                return;

            // These ids come from the whole stored tree, including items nested in folders, so an
            // orphan that matches a nested session is not added again at top level.
            var existingSessionIds = CollectPersistedSessionIds(mainSessionCollection);
            var fileStem = Path.GetFileNameWithoutExtension(importFilePath);
            var now = DateTime.Now;
            var orphanIndex = 0;

            foreach (var orphanSessionId in orphanSessionIds)
            {
                orphanIndex++;

                if (!existingSessionIds.Contains(orphanSessionId))
                {
                    // Example: a file "rack.db" with one orphan gives the name "rack". Three
                    // orphans become "rack (1)" to "rack (3)", and the counter also advances for
                    // ids that already exist, so numbers can be skipped.
                    var orphanName = orphanSessionIds.Count == 1
                        ? fileStem
                        : $"{fileStem} ({orphanIndex})";

                    mainSessionCollection.Insert(new SessionModel
                    {
                        Id = orphanSessionId,
                        Name = orphanName,
                        Created = now,
                        LastEdited = now,
                        CreatedBy = "Session File Importer",
                        LastEditedBy = "Session File Importer"
                    });
                }

                importedSessionIds.Add(orphanSessionId);
            }
        }

        private static HashSet<Guid> CollectPersistedSessionIds(ILiteCollection<SessionTreeItem> collection)
        {
            var ids = new HashSet<Guid>();
            foreach (var item in collection.FindAll())
            {
                CollectAllIds(item, ids);
            }

            return ids;
        }

        private static void CollectAllIds(SessionTreeItem item, HashSet<Guid> ids)
        {
            // Null children in a folder's Items are ignored.
            if (item == null)
                return;

            ids.Add(item.Id);

            if (item is SessionFolder folder && folder.Items != null)
            {
                foreach (var child in folder.Items)
                {
                    CollectAllIds(child, ids);
                }
            }
        }

        /// <summary>
        /// Calls ResplitSessionDatabaseFiles on each session, reaching sessions inside folders at
        /// any depth.
        /// </summary>
        private static void SplitSessionDatabaseFiles(SessionTreeItem item)
        {
            if (item is SessionModel session)
            {
                session.ResplitSessionDatabaseFiles();
            }
            else if (item is SessionFolder folder && folder.Items != null)
            {
                foreach (var child in folder.Items)
                {
                    SplitSessionDatabaseFiles(child);
                }
            }
        }
    }
}
