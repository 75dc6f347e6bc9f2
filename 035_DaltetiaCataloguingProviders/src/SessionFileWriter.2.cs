using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Daltetia.Cataloguing;
using LiteDB;
using System.Collections.ObjectModel;
using Daltetia.Data;

namespace Daltetia.Cataloguing.Providers
{
	[Export(typeof(ISessionFileWriter))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SessionFileWriter : ISessionFileWriter
	{
		const string DeviceStateFileIdKey = "DeviceStateFileId";

		private readonly CatalogueDbFactory _catalogueDbFactory;
		private readonly IDataContractSerializerEntityTypesProvider _entityTypesProvider;

		[ImportingConstructor]
		public SessionFileWriter(CatalogueDbFactory catalogueDbFactory, IDataContractSerializerEntityTypesProvider entityTypesProvider)
		{
			_catalogueDbFactory = catalogueDbFactory;
			_entityTypesProvider = entityTypesProvider;
		}

		public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName)
		{
			Save(files, sessionDevices, sessionName, Enumerable.Empty<byte[]>(), new Dictionary<string, string>());
		}

		public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, SessionFolder parentFolder)
		{
			Save(files, sessionDevices, sessionName, parentFolder, Enumerable.Empty<byte[]>(), new Dictionary<string, string>());
		}

		public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, IEnumerable<byte[]> screenshots, IReadOnlyDictionary<string, string> rackLocationMap)
		{
			// Every write takes the factory's write lock and opens its own database handle, so
			// writes never overlap.
			_catalogueDbFactory.Lock.EnterWriteLock();

			try
			{
				using (var db = _catalogueDbFactory.Open())
				{
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.Int32);

					deviceCollection.EnsureIndex(d => d.SessionId);
					deviceCollection.EnsureIndex(d => d.SchemaVersion);

					var sessionToInsert = CreateAndSerialiseSessionModel(files, sessionDevices, sessionName, screenshots, rackLocationMap);

					// Track inserted device rows and uploaded files for rollback
					var insertedDeviceIds = new List<Guid>();
					var uploadedFileIds = new List<string>();

					try
					{
						db.BeginTrans();
						SaveDeviceClones(db, deviceCollection, sessionDevices, sessionToInsert.Id, insertedDeviceIds, uploadedFileIds);
						collection.Insert(sessionToInsert);
						db.Commit();
					}
					catch
					{
						// The lists were filled inside the failed transaction, so this deletes
						// exactly those device rows and uploaded files. The exception is rethrown
						// afterwards so the caller still sees the failure.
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

		public void Save(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, SessionFolder parentFolder, IEnumerable<byte[]> screenshots, IReadOnlyDictionary<string, string> rackLocationMap)
		{
			// A null folder saves the session as a top-level document instead of placing it in the
			// tree.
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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.Int32);

					deviceCollection.EnsureIndex(d => d.SessionId);
					deviceCollection.EnsureIndex(d => d.SchemaVersion);

					var sessionToInsert = CreateAndSerialiseSessionModel(files, sessionDevices, sessionName, screenshots, rackLocationMap);

					// Track inserted device rows and uploaded files for rollback
					var insertedDeviceIds = new List<Guid>();
					var uploadedFileIds = new List<string>();
					SessionFolder folderClone;

					try
					{
						db.BeginTrans();

						SaveDeviceClones(db, deviceCollection, sessionDevices, sessionToInsert.Id, insertedDeviceIds, uploadedFileIds);
						// The clone is built after the device rows are written. If the tree walk
						// throws, for example on a broken parent chain, those rows are cleaned up
						// by the catch below.
						folderClone = CloneTreeInsertingSession(parentFolder, sessionToInsert);

						// The session collection stores the whole tree as one root document.
						// Update returns false when no root row exists yet, and only then is the
						// clone inserted.
						if (!collection.Update(folderClone))
						{
							collection.Insert(folderClone);
						}

						db.Commit();
					}
					catch
					{
						// Compensate any partially-written rows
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

		// Build a clone of the whole tree, starting at the root folder, with the new session added to the
		// parent folder. The live in-memory tree is only read, never changed.
		private SessionFolder CloneTreeInsertingSession(SessionFolder parentFolder, SessionModel sessionToInsert)
		{
			var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
			return CloneFolderInsertingSession(rootFolder, parentFolder.Id, sessionToInsert);
		}

		// Build a clone of the tree with the target folder removed. See CloneTreeInsertingSession.
		private SessionFolder CloneTreeExcludingFolder(SessionFolder folderToRemove)
		{
			// The parent must not be null. A folder with no parent throws a NullReferenceException
			// here, before any root lookup.
			var parentFolder = folderToRemove.ParentFolder;
			var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
			return CloneFolderExcludingFolder(rootFolder, folderToRemove.Id);
		}

		private SessionFolder CloneFolderInsertingSession(SessionFolder source, Guid targetParentId, SessionModel sessionToInsert)
		{
			var clone = CloneFolderShell(source);

			if (source.Items != null)
			{
				// The items are copied to a list before the loop, so a change to the live
				// collection during the walk cannot break the enumeration. Sessions and other
				// non-folder items are shared with the live tree, not cloned.
				foreach (var item in source.Items.ToList())
				{
					if (item is SessionFolder sub)
						clone.Items.Add(CloneFolderInsertingSession(sub, targetParentId, sessionToInsert));
					else
						clone.Items.Add(item);
				}
			}

			// Append the session at the end of the target folder
			if (source.Id == targetParentId)
				clone.Items.Add(sessionToInsert);

			return clone;
		}

		private SessionFolder CloneFolderExcludingFolder(SessionFolder source, Guid excludedFolderId)
		{
			var clone = CloneFolderShell(source);

			if (source.Items != null)
			{
				foreach (var item in source.Items.ToList())
				{
					if (item is SessionFolder sub)
					{
						// The excluded folder is dropped along with everything below it. The
						// device rows of its sessions must be deleted before this, because the
						// sessions are no longer reachable from the saved tree.
						if (sub.Id == excludedFolderId)
							continue;

						clone.Items.Add(CloneFolderExcludingFolder(sub, excludedFolderId));
					}
					else
					{
						clone.Items.Add(item);
					}
				}
			}

			return clone;
		}

		private static SessionFolder CloneFolderShell(SessionFolder source)
		{
			return new SessionFolder
			{
				Id = source.Id,
				Name = source.Name,
				IsRootFolder = source.IsRootFolder,
				ParentFolderId = source.ParentFolderId,
				Items = new ObservableCollection<SessionTreeItem>()
			};
		}

		private SessionFolder CloneTreeUpsertingSession(SessionFolder parentFolder, SessionModel session)
		{
			var rootFolder = parentFolder.IsRootFolder ? parentFolder : GetRootFolder(parentFolder);
			bool replaced;
			var replacedTree = CloneFolderReplacingSession(rootFolder, session, out replaced);

			// If the session was not found in the tree, insert it into its parent folder instead.
			return replaced ? replacedTree : CloneFolderInsertingSession(replacedTree, parentFolder.Id, session);
		}

		/// <summary>
		/// replaced is true when any descendant held a session with the replacement's id. Every
		/// match is swapped, not just the first one.
		/// </summary>
		private SessionFolder CloneFolderReplacingSession(SessionFolder source, SessionModel replacement, out bool replaced)
		{
			replaced = false;
			var clone = CloneFolderShell(source);

			if (source.Items != null)
			{
				foreach (var item in source.Items.ToList())
				{
					if (item is SessionFolder sub)
					{
						bool descendantReplaced;
						clone.Items.Add(CloneFolderReplacingSession(sub, replacement, out descendantReplaced));
						replaced |= descendantReplaced;
					}
					else if (item is SessionModel existing && existing.Id == replacement.Id)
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

		public void Save (SessionFolder folder)
		{
			_catalogueDbFactory.Lock.EnterWriteLock();

			try
			{
				using (var db = _catalogueDbFactory.Open ())
				{
					var collection = db.GetCollection<SessionTreeItem> ("session", BsonAutoId.Int32);

					// Perform upsert within explicit transaction for consistency with other writer ops
					db.BeginTrans();
					// Any folder given here is saved as its entire root tree, so a broken parent
					// chain throws before anything is written.
					collection.Upsert(GetRootFolder(folder));
					db.Commit();
				}
			}
			finally
			{
				_catalogueDbFactory.Lock.ExitWriteLock();
			}
		}

		public void Overwrite(SessionModel existingSession, IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, IEnumerable<byte[]> screenshots, IReadOnlyDictionary<string, string> rackLocationMap)
		{
			if (existingSession == null) throw new ArgumentNullException(nameof(existingSession));

			_catalogueDbFactory.Lock.EnterWriteLock();

			try
			{
				using (var db = _catalogueDbFactory.Open())
				{
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.Int32);

					deviceCollection.EnsureIndex(d => d.SessionId);
					deviceCollection.EnsureIndex(d => d.SchemaVersion);

					// Track inserted device rows and uploaded files for rollback
					var insertedDeviceIds = new List<Guid>();
					var uploadedFileIds = new List<string>();

					try
					{
						db.BeginTrans();

						// Delete old devices and insert new ones
						DeleteDevicesForSession(db, deviceCollection, existingSession.Id);
						SaveDeviceClones(db, deviceCollection, sessionDevices, existingSession.Id, insertedDeviceIds, uploadedFileIds);

						// Create overwritten session with same ID but new contents
						var overwrittenSession = BuildOverwrittenSessionModel(existingSession, files, screenshots, rackLocationMap);

						// Update the session in the tree (works for both root and nested sessions)
						if (existingSession.ParentFolder != null)
						{
							// Nested session - save a clone of the tree containing the overwritten session
							collection.Upsert(CloneTreeUpsertingSession(existingSession.ParentFolder, overwrittenSession));
						}
						else
						{
							// Session without a parent folder - save it directly
							collection.Upsert(overwrittenSession);
						}

						db.Commit();
					}
					catch
					{
						// Undo the failed transaction, including the old device deletion, then
						// compensate any partially-written device rows
						db.Rollback();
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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.Int32);

					// Capture all device clone file ids for this session before deletion
					var docs = deviceCollection.Query()
						.Where(BsonExpression.Create("SessionId = @0", session.Id))
						.ToDocuments()
						.ToList();

					db.BeginTrans();

					// Remove any device clone files kept in file storage
					foreach (var doc in docs)
					{
						// Rows with a missing, null or empty file id kept their state inline, so
						// there is no file to remove.
						if (doc.ContainsKey(DeviceStateFileIdKey) && !doc[DeviceStateFileIdKey].IsNull)
						{
							var fileId = doc[DeviceStateFileIdKey].AsString;
							if (!string.IsNullOrEmpty(fileId))
							{
								db.FileStorage.Delete(fileId);
							}
						}
					}

					// Delete device clones for this session
					deviceCollection.DeleteMany(d => d.SessionId == session.Id);

					// Delete the session from the tree
					collection.DeleteMany(s => s.Id == session.Id);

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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices", BsonAutoId.Int32);

					db.BeginTrans();

					// Deleting the root removes the whole tree document. Deleting any other folder
					// rewrites the root without that folder.
					if (folder.IsRootFolder)
					{
						// If we're deleting the root folder, delete all sessions with device clones
						var sessionsToDelete = GetAllSessionsInFolder(folder);
						foreach (var sessionId in sessionsToDelete)
						{
							DeleteDevicesForSession(db, deviceCollection, sessionId);
						}

						// Delete the root folder itself
						collection.DeleteMany(s => s.Id == folder.Id);
					}
					else
					{
						// Delete the device clones of all sessions within this folder and its nested folders
						var sessionsToDelete = GetAllSessionsInFolder(folder);
						foreach (var sessionId in sessionsToDelete)
						{
							DeleteDevicesForSession(db, deviceCollection, sessionId);
						}

						// Save a clone of the tree without this folder; the live tree is only read.
						var folderClone = CloneTreeExcludingFolder(folder);
						collection.Upsert(folderClone);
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
        /// Runs inside the caller's transaction and does not commit. It is a no-op when the session
        /// has no device rows.
        /// </summary>
        private void DeleteDevicesForSession(ILiteDatabase sessionDb, ILiteCollection<DeviceInfoState> deviceCollection, Guid sessionId)
        {
            // Capture all device clone file ids for this session before deletion
            var docs = deviceCollection.Query()
                .Where(BsonExpression.Create("SessionId = @0", sessionId))
                .ToDocuments()
                .ToList();

            // Remove any device clone files kept in file storage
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

            // Delete device clones for this session
            deviceCollection.DeleteMany(d => d.SessionId == sessionId);
        }

        private void SaveDeviceClones(ILiteDatabase db, ILiteCollection<DeviceInfoState> deviceCollection, IEnumerable<SessionDevice> deviceClones, Guid sessionId, List<Guid> insertedDeviceIds, List<string> uploadedFileIds)
		{
			// The known types come from the provider so that derived state types can be
			// serialized. The same serializer settings must be used on the reading side.
			var knownTypesSet = new HashSet<Type>(_entityTypesProvider.Create());
			// The last true sets preserveObjectReferences, so shared references and cycles in the
			// device state are kept.
			var serializer = new DataContractSerializer(typeof(DeviceSessionState), knownTypesSet, int.MaxValue, false, true, null);

			foreach (var clone in deviceClones)
			{
				// Serialize device clone to byte[] (no compression)
				using (var ms = new MemoryStream())
				{
					serializer.WriteObject(ms, clone.DeviceState);
					ms.Position = 0;
					byte[] bytes = ms.ToArray();

					var deviceInfoState = new DeviceInfoState
					{
						SourceInfo = clone.SourceDeviceInfo,
						SessionId = sessionId,
						SchemaVersion = 1
					};

					// A serialized state of more than 15,000,000 bytes goes to file storage under
					// an id built from the session id and the row id; smaller states stay inline
					// in DeviceState. Exactly one of DeviceState and DeviceStateFileId is set on
					// each row.
					if (bytes.Length > 15000000) // Large states are kept out of the document
					{
						// Store in file storage instead of inline in the document
                        string fileId = string.Format("device_{0}_{1}", sessionId, deviceInfoState.Id);
                        // ToArray above does not use the position, but Upload reads from the
                        // current position, so the stream must be rewound here or an empty file is
                        // stored.
                        ms.Position = 0;
                        db.FileStorage.Upload(
                            fileId,
                            fileId + ".dat",
                            ms);
                        uploadedFileIds.Add(fileId);

                        deviceInfoState.DeviceState = null;
                        deviceInfoState.DeviceStateFileId = fileId;
					}
					else
					{
						deviceInfoState.DeviceState = bytes;
						deviceInfoState.DeviceStateFileId = null;
					}

					deviceCollection.Insert(deviceInfoState);
					insertedDeviceIds.Add(deviceInfoState.Id);
				}
			}
		}

        /// <summary>
        /// Runs after the failed transaction, in a new one, and deletes only the rows and files
        /// recorded during this call. Any failure here is swallowed so the caller sees the original
        /// exception from the rethrow.
        /// </summary>
        private static void RollbackPartialInsert(ILiteDatabase db, ILiteCollection<DeviceInfoState> deviceCollection, List<Guid> insertedDeviceIds, List<string> uploadedFileIds)
        {
            try
            {
                db.BeginTrans();
                foreach (var id in insertedDeviceIds)
                    deviceCollection.Delete(id);
                foreach (var fid in uploadedFileIds)
                    db.FileStorage.Delete(fid);
                db.Commit();
            }
            catch
            {
                // best-effort rollback
            }
        }


		/// <summary>
		/// Collects session ids recursively, depth first. A null folder or null Items gives an
		/// empty list.
		/// </summary>
		private List<Guid> GetAllSessionsInFolder(SessionFolder folder)
		{
			var result = new List<Guid>();
			
			if (folder?.Items == null)
				return result;

			foreach (var item in folder.Items)
			{
				if (item is SessionModel session)
				{
					result.Add(session.Id);
				}
				else if (item is SessionFolder subFolder)
				{
					result.AddRange(GetAllSessionsInFolder(subFolder));
				}
			}
			
			return result;
		}

		/// <summary>
		/// Walks up through ParentFolder until it reaches a folder marked IsRootFolder. A chain
		/// that ends without a root throws InvalidOperationException naming the last folder
		/// reached.
		/// </summary>
		private SessionFolder GetRootFolder(SessionFolder currentFolder)
		{
			var folder = currentFolder;

			/* If the folder is not the root folder, navigate up the parent folders */
			while (!folder.IsRootFolder)
			{
				// Capture the id before moving up, for the error message
				var currentId = folder.Id;

				folder = folder.ParentFolder;
				
				if (folder == null)
				{
					throw new InvalidOperationException($"Could not parent session folder for folder with ID: {currentId}");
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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					
					// Perform the upsert within an explicit transaction
					db.BeginTrans();
					{
						/* For sessions with parent folders, we need to save the root folder to maintain the tree structure */
						if (item.ParentFolder != null)
						{
							// The item is saved through its root document. This relies on the live
							// tree already containing the changed item.
							var rootFolder = GetRootFolder(item.ParentFolder);
							/* Save the root folder which contains the updated item in its tree structure */
							collection.Upsert(rootFolder);
						}
						else
						{
							/* For items without parents, check whether the item is a root folder */
							if (item is SessionFolder possibleRootFolder && possibleRootFolder.IsRootFolder)
							{
								/* Save the root folder itself as it is the entire tree structure */
								collection.Upsert(possibleRootFolder);
							}
							else
							{
								/* Save other items (sessions without folders, or non-root folders) as-is */
								collection.Upsert(item);
							}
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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					
					// Make entry creation transactional with other root writes
					db.BeginTrans();
					{
						collection.Upsert(session as SessionTreeItem);
					}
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
					var collection = db.GetCollection<SessionTreeItem>("session", BsonAutoId.Int32);
					db.BeginTrans();
					// This deletes only a top-level document with this id. A session nested in a
					// folder is left untouched.
					collection.Delete(sessionId);
					db.Commit();
				}
			}
			finally
			{
				_catalogueDbFactory.Lock.ExitWriteLock();
			}
		}

		private SessionModel CreateAndSerialiseSessionModel(IEnumerable<SessionDatabaseInformation> files, IEnumerable<SessionDevice> sessionDevices, string sessionName, IEnumerable<byte[]> screenshots, IReadOnlyDictionary<string, string> rackLocationMap)
		{
			var sessionToInsert = new SessionModel();
			// The id is a new Guid for each call, so saving the same content twice makes two
			// separate sessions.
			sessionToInsert.Id = Guid.NewGuid();
			sessionToInsert.Name = sessionName;
			sessionToInsert.Created = DateTime.Now;
			sessionToInsert.LastEdited = DateTime.Now;
			sessionToInsert.CreatedBy = "User";
			sessionToInsert.LastEditedBy = "User";
			// files is stored as given, not copied, so a lazy enumerable is only evaluated when
			// the session is serialized.
			sessionToInsert.SessionDatabaseFiles = files;
			// screenshots and rackLocationMap must not be null. Both are copied, so later changes
			// by the caller are not stored.
			sessionToInsert.Screenshots = screenshots.ToList();
			sessionToInsert.RackLocationNameMap = rackLocationMap.ToDictionary(b => b.Key, b => b.Value);
			sessionToInsert.Devices = new List<DeviceInfoState>();
			return sessionToInsert;
		}
		
		private static SessionModel BuildOverwrittenSessionModel(SessionModel existing, IEnumerable<SessionDatabaseInformation> files, IEnumerable<byte[]> screenshots, IReadOnlyDictionary<string, string> rackLocationMap)
		{
			var overwritten = new SessionModel();
			overwritten.Id = existing.Id; // Keep the same ID for overwriting
			overwritten.Name = existing.Name; // Keep the same name
			overwritten.Created = existing.Created; // Keep original creation date
			overwritten.CreatedBy = existing.CreatedBy; // Keep original creator
			overwritten.LastEdited = DateTime.Now; // Update last edited date
			overwritten.LastEditedBy = "User"; // Update last editor
			overwritten.SessionDatabaseFiles = files;
			overwritten.Screenshots = screenshots.ToList();
			overwritten.RackLocationNameMap = rackLocationMap.ToDictionary(b => b.Key, b => b.Value);
			overwritten.Devices = new List<DeviceInfoState>();
			return overwritten;
		}
	}
}
