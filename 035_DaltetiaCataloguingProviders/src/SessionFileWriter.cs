/*
 * Persists a tree of session folders and sessions to a LiteDB catalogue database, and stores each
 * session's device states as separate documents in the "sessionDevices" collection, with large
 * ones moved to LiteDB FileStorage. Each public write method takes the factory's write lock, opens
 * the database, works inside one transaction and commits, releasing the lock in a finally block.
 * The whole folder tree is written as one document from its root folder. So any change inside the
 * tree is made by cloning from the root with the change applied, then passing the clone through
 * CloneForPersistence to empty each session's device list. When saving or overwriting a session
 * fails, the code rolls back and then deletes any device documents and files it had already
 * written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LiteDB;
using Daltetia.Data;
using Daltetia.Cataloguing;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Exported to MEF under ISessionFileWriter with a Shared creation policy, so a container hands
    /// out a single instance and every caller shares the same factory lock.
    /// </summary>
    [Export(typeof(ISessionFileWriter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SessionFileWriter : ISessionFileWriter
    {
        /// <summary>
        /// Raw BSON field name read from device documents in the delete paths, to find the
        /// FileStorage entry that holds an oversized device state.
        /// </summary>
        const string DeviceStateFileIdKey = "DeviceStateFileId";
        /// <summary>
        /// Supplies both the Lock that serialises every write method here and the Open call that
        /// creates the database handle disposed at the end of each method.
        /// </summary>
        private readonly CatalogueDbFactory _catalogueDbFactory;
        /// <summary>
        /// Supplies the known types given to the DataContractSerializer, so device state graphs
        /// that hold derived entity types can be serialised.
        /// </summary>
        private readonly IDataContractSerializerEntityTypesProvider _entityTypesProvider;

        /// <summary>
        /// MEF injects both dependencies; they are stored unchanged and not checked for null.
        /// </summary>
        [ImportingConstructor]
        public SessionFileWriter(
            CatalogueDbFactory catalogueDbFactory,
            IDataContractSerializerEntityTypesProvider entityTypesProvider)
        {
            _catalogueDbFactory = catalogueDbFactory;
            _entityTypesProvider = entityTypesProvider;
        }

        public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName)
        {
            // Root-level save with no screenshots and an empty rack location map; it delegates to
            // the five-argument overload.
            Save(files, sessionDevices, sessionName, Enumerable.Empty<byte[]>(), new Dictionary<string, string>());
        }

        public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, SessionFolder parentFolder)
        {
            // Same defaults as the overload above, but routed through the folder-aware overload.
            // That overload falls back to a root-level save when parentFolder is null.
            Save(files, sessionDevices, sessionName, parentFolder, Enumerable.Empty<byte[]>(), new Dictionary<string, string>());
        }

        public void Save(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackLocationMap)
        {
            // The write lock is taken before the database is opened and released in finally, so a
            // failure in Open or in the transaction still frees it.
            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");
                    
                    // Indexes on SessionId support the "SessionId = @0" queries that the delete
                    // paths use to find a session's devices.
                    deviceCollection.EnsureIndex(d => d.SessionId);
                    deviceCollection.EnsureIndex(d => d.SchemaVersion);
                    
                    // The session model is built before the transaction starts. It gets a fresh
                    // Guid, and that Guid becomes the SessionId of every device document saved
                    // below.
                    var session = CreateAndSerialiseSessionModel(files, sessionDevices, sessionName, screenshots, rackLocationMap);

                    // Track what we insert for rollback
                    var insertedDeviceIds = new List<Guid>();
                    var uploadedFileIds = new List<string>();

                    try
                    {
                        db.BeginTrans();
                        // Device documents are written before the session document, so a failure
                        // while inserting the session still leaves the device ids in the lists
                        // that RollbackPartialInsert uses to clean up.
                        SaveDeviceClones(db, deviceCollection, sessionDevices, session.Id, insertedDeviceIds, uploadedFileIds);
                        // With no parent folder, the session is stored as its own top-level
                        // document in the "session" collection.
                        liteCollection.Insert(session);
                        db.Commit();
                    }
                    catch
                    {
                        // Rollback any partial inserts
                        RollbackPartialInsert(db, deviceCollection, insertedDeviceIds, uploadedFileIds);
                        // The original exception is rethrown after cleanup; errors raised during
                        // cleanup are swallowed inside RollbackPartialInsert.
                        throw;
                    }
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, SessionFolder parentFolder,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackLocationMap)
        {
            // A null parent means the session belongs at the root level, so the
            // document-per-session overload handles it.
            if (parentFolder == null)
            {
                Save(files, sessionDevices, sessionName, screenshots, rackLocationMap);
                return;
            }

            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");
                    
                    deviceCollection.EnsureIndex(d => d.SessionId);
                    deviceCollection.EnsureIndex(d => d.SchemaVersion);
                    
                    var session = CreateAndSerialiseSessionModel(files, sessionDevices, sessionName, screenshots, rackLocationMap);

                    // Track what we insert for rollback
                    var insertedDeviceIds = new List<Guid>();
                    var uploadedFileIds = new List<string>();

                    try
                    {
                        db.BeginTrans();
                        SaveDeviceClones(db, deviceCollection, sessionDevices, session.Id, insertedDeviceIds, uploadedFileIds);
                        
                        // Clone the whole tree from the root with the new session inserted into the parent folder.
                        var treeToSave = CloneForPersistence(CloneTreeInsertingSession(parentFolder, session));
                        
                        // LiteDB's Update returns false when no document has the root folder's Id,
                        // for example when the tree has never been saved before.
                        if (!liteCollection.Update(treeToSave))
                        {
                            // If Update returned false (not found), insert instead
                            liteCollection.Insert(treeToSave);
                        }
                        
                        db.Commit();
                    }
                    catch
                    {
                        // Rollback any partial inserts
                        RollbackPartialInsert(db, deviceCollection, insertedDeviceIds, uploadedFileIds);
                        throw;
                    }
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Clones the session tree from root, inserting the given session into the specified parent folder.
        /// Only used when adding a new session to the database.
        /// </summary>
        private SessionFolder CloneTreeInsertingSession(SessionFolder parentFolder, SessionModel sessionToInsert)
        {
            // If the parent is already the root it is used directly; otherwise the ParentFolder
            // links are walked up to the root.
            var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
            // Only folder Ids are compared, so the session lands in whichever cloned folder has
            // the same Id as parentFolder.
            return CloneFolderInsertingSession(rootFolder, parentFolder.Id, sessionToInsert);
        }

        /// <summary>
        /// Clones the session tree from root, excluding the specified folder.
        /// Used when deleting a subfolder - the folder is removed by not being cloned.
        /// </summary>
        private SessionFolder CloneTreeExcludingFolder(SessionFolder folderToRemove)
        {
            // Needs a non-null ParentFolder, so Delete(SessionFolder) only calls this for non-root
            // folders.
            var parentFolder = folderToRemove.ParentFolder;
            var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
            // Cloning from the root and skipping one Id removes that folder and everything under
            // it from the saved tree.
            return CloneFolderExcludingFolder(rootFolder, folderToRemove.Id);
        }

        /// <summary>
        /// Rebuilds each folder as a new shell but keeps non-folder items as the same object
        /// references, so only folder objects are new. If no folder matches targetParentId, the
        /// returned tree does not contain the session.
        /// </summary>
        private SessionFolder CloneFolderInsertingSession(SessionFolder source, Guid targetParentId, SessionModel sessionToInsert)
        {
            var clone = CloneFolderShell(source);
            
            if (source.Items != null)
            {
                // ToList takes a snapshot of Items before the loop, so the loop walks a separate
                // list and not the live collection.
                foreach (var item in source.Items.ToList())
                {
                    if (item is SessionFolder childFolder)
                        clone.Items.Add(CloneFolderInsertingSession(childFolder, targetParentId, sessionToInsert));
                    else
                        clone.Items.Add(item);
                }
            }

            // If this is the target parent folder, add the new session to its clone
            if (source.Id == targetParentId)
                clone.Items.Add(sessionToInsert);

            return clone;
        }

        /// <summary>
        /// Recursive copy in which any child folder with the excluded Id is dropped together with
        /// its whole subtree; sessions are kept as the same references.
        /// </summary>
        private SessionFolder CloneFolderExcludingFolder(SessionFolder source, Guid excludedFolderId)
        {
            var clone = CloneFolderShell(source);
            
            if (source.Items != null)
            {
                foreach (var item in source.Items.ToList())
                {
                    if (item is SessionFolder childFolder)
                    {
                        // Skip the excluded folder
                        if (childFolder.Id == excludedFolderId)
                            continue;
                        clone.Items.Add(CloneFolderExcludingFolder(childFolder, excludedFolderId));
                    }
                    else
                    {
                        clone.Items.Add(item);
                    }
                }
            }

            return clone;
        }

        /// <summary>
        /// Copies only the folder's identity and placement fields and gives it a new empty
        /// ObservableCollection, so callers fill Items themselves and the source's Items are never
        /// shared.
        /// </summary>
        private static SessionFolder CloneFolderShell(SessionFolder source)
        {
            return new SessionFolder
            {
                Id = source.Id,
                Name = source.Name,
                IsRootFolder = source.IsRootFolder,
                ParentFolderId = source.ParentFolderId,
                Items = new System.Collections.ObjectModel.ObservableCollection<SessionTreeItem>()
            };
        }

        /// <summary>
        /// Returns a shallow clone of a tree item tailored for persistence.
        /// Sessions have their device states stripped out, because devices are persisted
        /// separately in the "sessionDevices" collection.
        /// Folders are recursed into so their children are also sanitised.
        /// </summary>
        private static SessionTreeItem CloneForPersistence(SessionTreeItem item)
        {
            if (item is SessionModel sessionModel)
            {
                // Only the listed fields are carried over to the new model; Devices is replaced
                // with an empty array, and Screenshots and RackLocationNameMap are the same
                // references as in the source.
                var sanitised = new SessionModel
                {
                    Id = sessionModel.Id,
                    Name = sessionModel.Name,
                    Created = sessionModel.Created,
                    LastEdited = sessionModel.LastEdited,
                    CreatedBy = sessionModel.CreatedBy,
                    LastEditedBy = sessionModel.LastEditedBy,
                    Devices = Array.Empty<DeviceInfoState>(),
                    Screenshots = sessionModel.Screenshots,
                    RackLocationNameMap = sessionModel.RackLocationNameMap
                };
                // Session database file information is copied through the model's own method and
                // not by the property list above.
                sanitised.CopySessionDatabaseFilesFrom(sessionModel);
                
                return sanitised;
            }

            if (item is SessionFolder folder)
            {
                var folderClone = CloneFolderShell(folder);
                if (folder.Items != null)
                {
                    foreach (var child in folder.Items.ToList())
                    {
                        folderClone.Items.Add(CloneForPersistence(child));
                    }
                }
                return folderClone;
            }

            // Items that are neither sessions nor folders are returned as the same object, without
            // cloning.
            return item;
        }

        /// <summary>
        /// Clones the session tree from root, replacing the existing session with the new one.
        /// Used when overwriting a session.
        /// </summary>
        private SessionFolder CloneTreeUpsertingSession(SessionFolder parentFolder, SessionModel session)
        {
            var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
            // Every session in the tree whose Id matches the replacement's is swapped for the
            // replacement, wherever it sits.
            var cloned = CloneFolderReplacingSession(rootFolder, session, out var replaced);
            
            if (!replaced)
                cloned = CloneFolderInsertingSession(cloned, parentFolder.Id, session);
            
            return cloned;
        }

        /// <summary>
        /// Sets replaced to true when this folder or any folder below it contained a session with
        /// the replacement's Id, by OR-ing the flags of the child calls.
        /// </summary>
        private SessionFolder CloneFolderReplacingSession(SessionFolder source, SessionModel replacement, out bool replaced)
        {
            replaced = false;
            var clone = CloneFolderShell(source);
            
            if (source.Items != null)
            {
                foreach (var item in source.Items.ToList())
                {
                    if (item is SessionFolder childFolder)
                    {
                        var childClone = CloneFolderReplacingSession(childFolder, replacement, out var childReplaced);
                        clone.Items.Add(childClone);
                        replaced = replaced || childReplaced;
                    }
                    else if (item is SessionModel oldSession && oldSession.Id == replacement.Id)
                    {
                        clone.Items.Add(replacement);
                        replaced = true;
                    }
                    else
                    {
                        clone.Items.Add(item);
                    }
                }
            }
            
            return clone;
        }

        public void Save(SessionFolder folder)
        {
            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");

                    db.BeginTrans();
                    // Always persist the whole tree from its root folder
                    liteCollection.Upsert(CloneForPersistence(GetRootFolder(folder)));
                    db.Commit();
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        public void Overwrite(SessionModel existingSession, IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackLocationMap)
        {
            // Checked before the lock is taken, so a null argument never touches the database.
            if (existingSession == null) throw new ArgumentNullException(nameof(existingSession));

            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");
                    
                    deviceCollection.EnsureIndex(d => d.SessionId);
                    deviceCollection.EnsureIndex(d => d.SchemaVersion);
                    
                    var insertedDeviceIds = new List<Guid>();
                    var uploadedFileIds = new List<string>();
                    try
                    {
                        db.BeginTrans();
                        // Existing device documents and their FileStorage files are removed before
                        // the new ones are written under the same session Id. All of this is in
                        // one transaction, so the Rollback in RollbackPartialInsert undoes the
                        // deletes as well.
                        DeleteDevicesForSession(db, deviceCollection, existingSession.Id);
                        SaveDeviceClones(db, deviceCollection, sessionDevices, existingSession.Id, insertedDeviceIds, uploadedFileIds);

                        // Build the new serialized session model from source DTOs.
                        var updatedSession = BuildOverwrittenSessionModel(existingSession, files, screenshots, rackLocationMap);

                        // A session inside a folder is stored as part of the root document, so the
                        // whole tree is rewritten; a session without a parent is its own top-level
                        // document.
                        if (existingSession.ParentFolder != null)
                        {
                            // Clone the tree upserting the updated session model, and strip heavy fields.
                            var treeToSave = CloneForPersistence(CloneTreeUpsertingSession(existingSession.ParentFolder, updatedSession));
                            liteCollection.Upsert(treeToSave);
                        }
                        else
                        {
                            liteCollection.Upsert(updatedSession);
                        }
                        
                        db.Commit();
                    }
                    catch
                    {
                        RollbackPartialInsert(db, deviceCollection, insertedDeviceIds, uploadedFileIds);
                        throw;
                    }
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        public void Delete(SessionModel session)
        {
            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");

                    // The session's device documents are read before the transaction starts, to
                    // collect the FileStorage ids they refer to.
                    var sessionDeviceDocs = deviceCollection
                        .Query()
                        .Where(BsonExpression.Create("SessionId = @0", session.Id))
                        .ToDocuments()
                        .ToList();

                    db.BeginTrans();

                    // Delete FileStorage files created for oversized device states.
                    foreach (var doc in sessionDeviceDocs)
                    {
                        // Device states at or below the size limit have a null DeviceStateFileId,
                        // so only offloaded states cause a FileStorage delete.
                        if (doc.ContainsKey(DeviceStateFileIdKey) && !doc[DeviceStateFileIdKey].IsNull)
                        {
                            var fileId = doc[DeviceStateFileIdKey].AsString;
                            if (!string.IsNullOrEmpty(fileId))
                            {
                                db.FileStorage.Delete(fileId);
                            }
                        }
                    }

                    // Device documents are removed by SessionId, and then any "session" document
                    // whose Id equals the session's Id is removed.
                    deviceCollection.DeleteMany(d => d.SessionId == session.Id);
                    liteCollection.DeleteMany(s => s.Id == session.Id);
                    db.Commit();
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        public void Delete(SessionFolder folder)
        {
            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");
                    
                    db.BeginTrans();
                    
                    // A root folder is its own top-level document, so deleting it removes that
                    // document after clearing the devices of every session found anywhere beneath
                    // it.
                    if (folder.IsRootFolder)
                    {
                        // Collects session Ids recursively through all subfolders, so nested
                        // sessions lose their device documents too.
                        var sessionsToDelete = GetAllSessionsInFolder(folder);
                        foreach (var sessionId in sessionsToDelete)
                        {
                            DeleteDevicesForSession(db, deviceCollection, sessionId);
                        }
                        liteCollection.DeleteMany(s => s.Id == folder.Id);
                    }
                    else
                    {
                        // Recursively delete all sessions within the folder and its subfolders
                        var sessionsInFolder = GetAllSessionsInFolder(folder);
                        foreach (var sessionId in sessionsInFolder)
                        {
                            DeleteDevicesForSession(db, deviceCollection, sessionId);
                        }

                        // Clone the tree excluding the deleted folder
                        var treeToSave = CloneForPersistence(CloneTreeExcludingFolder(folder));
                        
                        // Upsert the root without the deleted subfolder
                        liteCollection.Upsert(treeToSave);
                    }

                    db.Commit();
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes a session's FileStorage entries and then its device documents. Runs inside the
        /// caller's transaction and does not commit.
        /// </summary>
        private void DeleteDevicesForSession(ILiteDatabase sessionDb, ILiteCollection<DeviceInfoState> deviceCollection, Guid sessionId)
        {
            var docs = deviceCollection
                .Query()
                .Where(BsonExpression.Create("SessionId = @0", sessionId))
                .ToDocuments()
                .ToList();

            foreach (var doc in docs)
            {
                if (doc.ContainsKey(DeviceStateFileIdKey) && !doc[DeviceStateFileIdKey].IsNull)
                {
                    var fileId = doc[DeviceStateFileIdKey].AsString;
                    if (!string.IsNullOrEmpty(fileId))
                    {
                        sessionDb.FileStorage.Delete(fileId);
                    }
                }
            }

            deviceCollection.DeleteMany(d => d.SessionId == sessionId);
        }

        private void SaveDeviceClones(
            ILiteDatabase db,
            ILiteCollection<DeviceInfoState> deviceCollection, 
            IEnumerable<SessionDevice> deviceClones, 
            Guid sessionId,
            List<Guid> insertedDeviceIds,
            List<string> uploadedFileIds)
        {
            // The serializer is built once per call and reused for every device in the loop.
            var entityTypes = new HashSet<Type>(_entityTypesProvider.Create());
            // preserveObjectReferences keeps shared references and cycles in the device state
            // graph intact, and the int.MaxValue item limit stops large graphs from being
            // rejected.
            var deviceSerializer = new DataContractSerializer(
                typeof(DeviceSessionState),
                entityTypes,
                maxItemsInObjectGraph: int.MaxValue,
                ignoreExtensionDataObject: false,
                preserveObjectReferences: true,
                dataContractSurrogate: null);

            foreach (var deviceClone in deviceClones)
            {
                using (var memoryStream = new MemoryStream())
                {
                    deviceSerializer.WriteObject(memoryStream, deviceClone.DeviceState);
                    memoryStream.Position = 0;
                    // ToArray copies the whole buffer no matter where Position is, so
                    // serializedBytes always holds the full serialised state.
                    var serializedBytes = memoryStream.ToArray();

                    var deviceState = new DeviceInfoState
                    {
                        SourceInfo = deviceClone.SourceDeviceInfo,
                        SessionId = sessionId,
                        SchemaVersion = 1
                    };

                    // Guard against LiteDB's per-document size limit: oversized states are
                    // offloaded to LiteDB FileStorage and only the file id is stored here.
                    const int maxEmbeddedBytes = 15000000; // 15 MB soft ceiling

                    // For example, a 20,000,000-byte state is over the 15,000,000-byte ceiling and
                    // goes to FileStorage, while a 15,000,000-byte state stays embedded because
                    // the test is strictly greater than.
                    if (serializedBytes.Length > maxEmbeddedBytes)
                    {
                        // The file id combines the session id and this device document's Id; the
                        // delete paths later read it back through DeviceStateFileIdKey.
                        var fileId = $"device_{sessionId}_{deviceState.Id}";
                        // The stream is rewound because Upload reads from the current position,
                        // which is at the end after WriteObject.
                        memoryStream.Position = 0;

                        db.FileStorage.Upload(fileId, $"{fileId}.dat", memoryStream);
                        // The id is recorded right after upload, so a failure later in the loop
                        // still lets the rollback delete this file.
                        uploadedFileIds.Add(fileId);

                        deviceState.DeviceState = null;
                        deviceState.DeviceStateFileId = fileId;
                    }
                    else
                    {
                        deviceState.DeviceState = serializedBytes;
                        deviceState.DeviceStateFileId = null;
                    }

                    deviceCollection.Insert(deviceState);
                    // Ids are recorded only after a successful insert, so the rollback lists hold
                    // just what was actually written.
                    insertedDeviceIds.Add(deviceState.Id);
                }
            }
        }

        /// <summary>
        /// Undoes the failed transaction and then deletes the recorded device documents and files
        /// in a new transaction, so nothing written by the failed call is left behind.
        /// </summary>
        private static void RollbackPartialInsert(
            ILiteDatabase db,
            ILiteCollection<DeviceInfoState> deviceCollection,
            List<Guid> insertedDeviceIds,
            List<string> uploadedFileIds)
        {
            try
            {
                // The failed transaction is rolled back first, then the cleanup runs in its own
                // transaction. Ids that were never written make Delete a no-op rather than an error.
                db.Rollback();
                db.BeginTrans();
                foreach (var deviceId in insertedDeviceIds)
                    deviceCollection.Delete(deviceId);
                foreach (var fileId in uploadedFileIds)
                    db.FileStorage.Delete(fileId);
                db.Commit();
            }
            catch
            {
                // Best effort rollback; if this fails, the caller still has the original exception.
            }
        }

        /// <summary>
        /// Depth-first walk that returns Ids of sessions directly in the folder and in every
        /// subfolder, in tree order. A null folder or null Items gives an empty list.
        /// </summary>
        private List<Guid> GetAllSessionsInFolder(SessionFolder folder)
        {
            var sessions = new List<Guid>();
            if (folder?.Items == null) return sessions;

            foreach (var item in folder.Items)
            {
                if (item is SessionModel session)
                {
                    sessions.Add(session.Id);
                }
                else if (item is SessionFolder subFolder)
                {
                    sessions.AddRange(GetAllSessionsInFolder(subFolder));
                }
            }
            return sessions;
        }
        
        /// <summary>
        /// Follows ParentFolder links until a folder flagged IsRootFolder is found; a folder that
        /// is already root is returned as it is.
        /// </summary>
        private SessionFolder GetRootFolder(SessionFolder currentFolder)
        {
            var folder = currentFolder;
            while (!folder.IsRootFolder)
            {
                var parentId = folder.Id;
                folder = folder.ParentFolder;
                if (folder == null)
                {
                    // The chain ended before reaching a root, so the tree can't be stored from its
                    // root; the message reports the last folder reached.
                    throw new InvalidOperationException($"Could not parent session folder for folder with ID: {parentId}");
                }
            }
            return folder;
        }

        public void Update(SessionTreeItem item)
        {
        	_catalogueDbFactory.Lock.EnterWriteLock();
        	try
        	{
	        	using (var db = _catalogueDbFactory.Open())
	            {
	                var liteCollection = db.GetCollection<SessionTreeItem>("session");
	
	                db.BeginTrans();
	                // Persist the whole tree from its root folder when the item has a parent.
	                if (item.ParentFolder != null)
	                {
	                    var rootFolder = GetRootFolder(item.ParentFolder);
	                    liteCollection.Upsert(CloneForPersistence(rootFolder));
	                }
	                else
	                {
	                    // Without a parent, persist the item itself.
	                    if (item is SessionFolder rootFolder && rootFolder.IsRootFolder)
	                    {
	                        liteCollection.Upsert(CloneForPersistence(rootFolder));
	                    }
	                    else
	                    {
	                        liteCollection.Upsert(CloneForPersistence(item));
	                    }
	                }
	                db.Commit();
	            }
        	}
        	finally
        	{
        		_catalogueDbFactory.Lock.ExitWriteLock();
        	}
        }

        public void SaveToRoot(SessionModel session)
        {
        	_catalogueDbFactory.Lock.EnterWriteLock();
        	try
        	{
	        	using (var db = _catalogueDbFactory.Open())
	            {
	                var liteCollection = db.GetCollection<SessionTreeItem>("session");

	                db.BeginTrans();
	                // Stores the session as its own top-level document, with an empty device list.
	                liteCollection.Upsert(CloneForPersistence(session));
	                db.Commit();
	            }
        	}
        	finally
        	{
        		_catalogueDbFactory.Lock.ExitWriteLock();
        	}	
        }

        public void RemoveFromRoot(Guid sessionId)
        {
        	_catalogueDbFactory.Lock.EnterWriteLock();
        	try
        	{
	        	using (var db = _catalogueDbFactory.Open())
	            {
	                var liteCollection = db.GetCollection<SessionTreeItem>("session");

	                db.BeginTrans();
	                // Deletes only the top-level document with this Id; device documents in
	                // "sessionDevices" are left unchanged.
	                liteCollection.Delete(sessionId);
	                db.Commit();
	            }
        	}
        	finally
        	{
        		_catalogueDbFactory.Lock.ExitWriteLock();
        	}	
        }

        /// <summary>
        /// Persists those items of the loaded tree whose session database files need to be re-split.
        /// Folders are recursed into when checking; non-session items are ignored.
        /// </summary>
        public int ResplitSessionDatabaseFiles(IEnumerable<SessionTreeItem> loadedTree)
        {
            // Materialise first so the dirty set is counted without re-walking the tree.
            var dirty = (loadedTree ?? Enumerable.Empty<SessionTreeItem>())
                .Where(NeedsResplit)
                .ToList();

            // Returns early without taking the lock when nothing needs writing.
            if (dirty.Count == 0) return 0;

            _catalogueDbFactory.Lock.EnterWriteLock();
            try
            {
                using (var db = _catalogueDbFactory.Open())
                {
                    var liteCollection = db.GetCollection<SessionTreeItem>("session");
                    db.BeginTrans();
                    foreach (var item in dirty)
                        liteCollection.Update(CloneForPersistence(item));
                    db.Commit();
                    // The count is of top-level items written: for example, three loaded items
                    // where one folder holds a dirty session gives 1.
                    return dirty.Count;
                }
            }
            finally
            {
                _catalogueDbFactory.Lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// A folder needs re-splitting if any descendant session does, checked through Any; items
        /// of other types never do.
        /// </summary>
        private static bool NeedsResplit(SessionTreeItem item)
        {
            if (item is SessionModel model)
                return model.NeedsResplit();

            if (item is SessionFolder folder && folder.Items != null)
                return folder.Items.Any(NeedsResplit);

            return false;
        }

        private SessionModel CreateAndSerialiseSessionModel(
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<SessionDevice> sessionDevices,
            string sessionName,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackLocationMap)
        {
            // Created and LastEdited each read DateTime.Now, as local time. Screenshots and the
            // rack map are copied into a new list and dictionary, and a null screenshots or
            // rackLocationMap makes ToList or ToDictionary throw ArgumentNullException.
            var mappings = new SessionModel
            {
                Id = Guid.NewGuid(),
                Name = sessionName,
                Created = DateTime.Now,
                LastEdited = DateTime.Now,
                CreatedBy = "User",
                LastEditedBy = "User",
                Screenshots = screenshots.ToList(),
                RackLocationNameMap = rackLocationMap.ToDictionary(a => a.Key, a => a.Value),
                Devices = new List<DeviceInfoState>() // Persisted separately
            };
            
            // File information is applied through the model's own method after construction and
            // not set as a property.
            mappings.SetAllSessionDatabaseFiles(files);

            return mappings;
        }

        private static SessionModel BuildOverwrittenSessionModel(
            SessionModel existing,
            IEnumerable<SessionDatabaseInformation> files,
            IEnumerable<byte[]> screenshots,
            IReadOnlyDictionary<string, string> rackLocationMap)
        {
            // Only LastEdited, LastEditedBy and the content collections change; the identity and
            // creation fields come from the existing model.
            var session = new SessionModel
            {
                Id = existing.Id,
                Name = existing.Name,
                Created = existing.Created,
                CreatedBy = existing.CreatedBy,
                LastEdited = DateTime.Now,
                LastEditedBy = "User",
                Screenshots = screenshots.ToList(),
                RackLocationNameMap = rackLocationMap.ToDictionary(a => a.Key, a => a.Value),
                Devices = new List<DeviceInfoState>() // Persisted separately
            };
            
            session.SetAllSessionDatabaseFiles(files);

            return session;
        }
    }
}
