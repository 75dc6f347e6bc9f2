  /*
   * Reads catalogue sessions from a LiteDB database while holding the factory's shared read lock.
   * Load finds one session by id, either at the root or nested in folders, copies its metadata
   * into a read model, and deserializes each device's state bytes with a DataContractSerializer.
   * Those bytes come from FileStorage or are stored inline. GetTree maps every raw session
   * document to a folder, session or plain item and attaches devices from one batch query. Both
   * public methods open a transaction, ensure the device indexes and report failures through the
   * event aggregator. On failure they return null or an empty sequence rather than throwing.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.IO;
  using System.Linq;
  using System.Runtime.Serialization;
  using LiteDB;
  using Prism.Events;
  using Daltetia.Cataloguing;
  using Daltetia.Data;
  using Daltetia.Diagnostics;

  namespace Daltetia.Cataloguing.Providers
  {
      /// <summary>
      /// Exported to MEF under the ISessionFileReader contract, so consumers resolve it through
      /// that interface.
      /// </summary>
      [Export(typeof(ISessionFileReader))]
      internal sealed class SessionFileReader : ISessionFileReader
      {
          private readonly CatalogueDbFactory _catalogueDbFactory;
          /// <summary>
          /// Supplies the known types handed to the DataContractSerializer in Load, so that derived
          /// types inside a device state graph can be read.
          /// </summary>
          internal IDataContractSerializerEntityTypesProvider _entityTypesProvider;
          private readonly IEventAggregator _eva;
          /// <summary>
          /// Set only after both EnsureIndex calls return, so an exception leaves it false and the
          /// next call tries again. The read lock is shared, so two readers can both see false and
          /// both run the index calls.
          /// </summary>
          private volatile bool _indexesEnsured;
  
          /// <summary>
          /// MEF calls this constructor and supplies all three dependencies.
          /// </summary>
          [ImportingConstructor]
          public SessionFileReader(CatalogueDbFactory catalogueDbFactory, IDataContractSerializerEntityTypesProvider entityTypesProvider,
              IEventAggregator eva)
          {
              _catalogueDbFactory = catalogueDbFactory;
              _entityTypesProvider = entityTypesProvider;
              _eva = eva;
          }

          /// <summary>
          /// The SessionId and SchemaVersion indexes serve the filters used by SafeGetDevices and
          /// SafeGetAllDevicesBySession.
          /// </summary>
          private void EnsureIndexesOnce(ILiteDatabase db)
          {
              if (_indexesEnsured) return;
              var col = db.GetCollection<DeviceInfoState>("sessionDevices");
              col.EnsureIndex(d => d.SessionId);
              col.EnsureIndex(d => d.SchemaVersion);
              _indexesEnsured = true;
          }

          #region ISessionFileReader

          /// <summary>
          /// Returns null both when the session is missing and when loading fails, so a caller
          /// cannot tell the two apart from the result. Devices that fail to read are left out
          /// rather than failing the whole load.
          /// </summary>
          public SessionReadModel Load(Guid sessionId)
          {
              // The lock is entered before the try, so the finally block releases it on every path
              // once it is held, including the early return when the session is not found.
              _catalogueDbFactory.Lock.EnterReadLock();
              try
              {
                  using (var db = _catalogueDbFactory.Open())
                  {
                      // Commit is reached only on the full success path. The not-found return and
                      // any exception skip it and leave disposal to the using block.
                      db.BeginTrans();
                      EnsureIndexesOnce(db);
                      var sessionCollection = db.GetCollection<SessionTreeItem>("session");
                      var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");
  
                      // Find the session by ID
                      SessionModel typedSession = null;
                      
                      // Try to find as root item first
                      var sessionItem = sessionCollection.FindOne(s => s.Id == sessionId);
                      // A null result or a root folder document both fail this pattern, so either
                      // case falls through to the folder scan.
                      if (sessionItem is SessionModel simpleSession)
                      {
                          typedSession = simpleSession;
                      }
                      else
                      {
                          // Search in folders recursively
                          var allItems = sessionCollection.FindAll();
                          // Only root folders are searched, in the order FindAll returns them, and
                          // the scan stops at the first match.
                          foreach (var item in allItems)
                          {
                              if (item is SessionFolder folder)
                              {
                                  typedSession = FindSessionInFolder(folder, sessionId);
                                  if (typedSession != null)
                                      break;
                              }
                          }
                      }

                      // An unknown id is reported as an error event rather than an exception.
                      if (typedSession == null)
                      {
                          _eva.GetEvent<InsertErrorEvent>().Publish(new LogInformation
                          {
                              Title = "Session not found",
                              Details = $"The session with ID {sessionId} was not found in the database."
                          });
                          return null;
                      }

                      // Create session model with metadata from the found session
                      var model = new SessionReadModel
                      {
                          Name = typedSession.Name,
                          Created = typedSession.Created,
                          LastEdited = typedSession.LastEdited,
                          CreatedBy = typedSession.CreatedBy,
                          LastEditedBy = typedSession.LastEditedBy,
                          SessionDatabaseFiles = typedSession.SessionDatabaseFiles,
                          Screenshots = typedSession?.Screenshots?.Any() == true ? typedSession.Screenshots : null,
                          RackLocationNameMap = typedSession?.RackLocationNameMap ?? new Dictionary<string, string>()
                      };
                      
                      // At this point an empty screenshot collection has become null and a missing
                      // rack map has become an empty dictionary. The device list is built next.
                      var sessionDevices = new List<SessionDevice>();
                      // Only documents for this session with SchemaVersion 1 are returned, so
                      // documents with any other version are silently ignored.
                      var devices = SafeGetDevices(deviceCollection, sessionId);
                      // The HashSet drops duplicate types from the provider before they become the
                      // serializer's known types.
                      var serializerTypes = new HashSet<Type>(_entityTypesProvider.Create());
                      // One serializer is reused for every device. With preserveObjectReferences
                      // set, shared references and cycles inside a state graph round-trip. The
                      // int.MaxValue limit removes the cap on graph size.
                      var serializer = new DataContractSerializer(typeof(DeviceSessionState), serializerTypes,
                          maxItemsInObjectGraph: int.MaxValue,
                          ignoreExtensionDataObject: false,
                          preserveObjectReferences: true,
                          dataContractSurrogate: null);
  
                      // Each device has its own try, so a serialization or argument failure drops
                      // only that device and the loop continues.
                      foreach (var deviceInfo in devices)
                      {
                          try
                          {
                              byte[] stateBytes;
                              // A non-empty file id means the state bytes live in FileStorage.
                              // Otherwise they are read from the document's DeviceState field.
                              if (!string.IsNullOrEmpty(deviceInfo.DeviceStateFileId))
                              {
                                  // Read state from FileStorage
  
                                  using (var fileStream = db.FileStorage.Exists(deviceInfo.DeviceStateFileId) ? db.FileStorage.OpenRead(deviceInfo.DeviceStateFileId) : null)
                                  {
                                      // A missing storage entry is logged, and continue skips the
                                      // device so the session still loads without it.
                                      if (fileStream == null)
                                      {
                                          _eva.GetEvent<InsertErrorEvent>().Publish(new LogInformation
                                          {
                                              Title = "Device state file not found",
                                              Details = $"FileStorage entry '{deviceInfo.DeviceStateFileId}' not found for device '{deviceInfo.SourceInfo?.OemModelName ?? "unknown"}'."
                                          });
                                          continue;
                                      }
                                      using (var ms = new MemoryStream())
                                      {
                                          // The whole stored file is buffered in memory before
                                          // deserializing.
                                          fileStream.CopyTo(ms);
                                          stateBytes = ms.ToArray();
                                      }
                                  }
  
                              }
                              else
                              {
                                  // Read state stored inline in the device document
                                  stateBytes = deviceInfo.DeviceState;
                              }
  
                              // If an inline DeviceState is null, the MemoryStream constructor
                              // throws ArgumentNullException. That type derives from
                              // ArgumentException, so it is caught below and the device is
                              // skipped.
                              using (var stream = new MemoryStream(stateBytes))
                              {
                                  sessionDevices.Add(new SessionDevice()
                                  {
                                      SourceDeviceInfo = deviceInfo.SourceInfo,
                                      DeviceState = (DeviceSessionState)serializer.ReadObject(stream)
                                  });
                              }
                          }
                          catch (SerializationException ex)
                          {
                              // Malformed or unrecognised serialized data is logged with the
                              // device's model name, or "unknown", and the device is omitted.
                              _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                              {
                                  Exception = ex,
                                  Details = $"Failed to deserialize device state for '{deviceInfo.SourceInfo?.OemModelName ?? "unknown"}'.",
                                  Title = "SessionFileReader Serialisation exception"
                              });
                          }
                          catch (ArgumentException ex)
                          {
                              // Catches ArgumentException and its subclasses, including the
                              // null-bytes case above.
                              _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                              {
                                  Exception = ex,
                                  Details = $"Incompatible data in device state for '{deviceInfo.SourceInfo?.OemModelName ?? "unknown"}'.",
                                  Title = "SessionFileReader Incompatible data in device state"
                              });
                          }
                      }
                      // Holds only the devices that deserialized, in query order. It is empty, not
                      // null, when none succeeded.
                      model.SessionDevices = sessionDevices;
                      db.Commit();
                      return model;
                  }
              }
              catch (Exception ex)
              {
                  // Any exception not handled per device, such as a failed database open or a
                  // non-cast query error, discards the whole load.
                  _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                  {
                      Exception = ex,
                      Details = $"Failed to load session with ID {sessionId}.",
                      Title = "SessionFileReader Failed to load session"
                  });
                  return null;
              }
              finally
              {
                  _catalogueDbFactory.Lock.ExitReadLock();
              }
          }
  
          /// <summary>
          /// Returns the root-level tree items. Nested folder contents come from each folder
          /// document's own Items.
          /// </summary>
          public IEnumerable<SessionTreeItem> GetTree()
          {
              _catalogueDbFactory.Lock.EnterReadLock();
  
              try
              {
                  using (var db = _catalogueDbFactory.Open())
                  {
                  // Commit at the end is reached only when the loop completes. Failures of single
                  // items are handled inside the loop.
                  db.BeginTrans();
                  EnsureIndexesOnce(db);
                  var deviceCollection = db.GetCollection<DeviceInfoState>("sessionDevices");

                  // Batch-load all devices grouped by session ID (single query instead of N+1)
                  var devicesBySession = SafeGetAllDevicesBySession(deviceCollection);

                  // Get raw BsonDocuments for the session tree
                  var docs = db.GetCollection("session").FindAll().ToList();
                  // Each document is classified by its keys, tested in order. "Items" makes it a
                  // folder even if it also has "Name". "Name" alone makes it a session. Anything
                  // else becomes a plain SessionTreeItem.
                  var result = new List<SessionTreeItem>();
                  for (int i = 0; i < docs.Count; i++)
                  {
                      try
                      {
                          var doc = docs[i];
                          if (doc.ContainsKey("Items"))
                          {
                              // Sessions nested anywhere inside the folder get their devices
                              // through the recursive fill.
                              var folder = BsonMapper.Global.ToObject<SessionFolder>(doc);
                              PopulateDevicesInFolder(folder, devicesBySession);
                              result.Add(folder);
                          }
                          else if (doc.ContainsKey("Name"))
                          {
                              var session = BsonMapper.Global.ToObject<SessionModel>(doc);
                              // Every root session ends up with a non-null Devices list, empty
                              // when the map has no entry for its id.
                              if (devicesBySession.TryGetValue(session.Id, out var devs))
                                  session.Devices = devs;
                              else
                                  session.Devices = new List<DeviceInfoState>();
                              result.Add(session);
                          }
                          else
                          {
                              var branch = BsonMapper.Global.ToObject<SessionTreeItem>(doc);
                              result.Add(branch);
                          }
                      }
                      catch (Exception ex)
                      {
                          // A document that fails to map is logged with its index and skipped. The
                          // other items are still returned.
                          _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                          {
                              Exception = ex,
                              Details = $"Failed to deserialize session item at index {i}.",
                              Title = "SessionFileReader Failed to deserialize session item"
                          });
                      }
                  }
                  db.Commit();
                  return result;
                  }
              }
              catch (Exception ex)
              {
                  // A failure outside the per-item loop returns an empty tree rather than a
                  // partial one.
                  _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                  {
                      Exception = ex,
                      Title = "Failed to read session files from database"
                  });
                  return Enumerable.Empty<SessionTreeItem>();
              }
              finally
              {
                  _catalogueDbFactory.Lock.ExitReadLock();
              }
          }
          #endregion

          /// <summary>
          /// Depth-first search. Each item is checked, and a subfolder is searched fully before its
          /// later siblings, so a match in an earlier subfolder wins. A folder with null Items
          /// yields null.
          /// </summary>
          private static SessionModel FindSessionInFolder(SessionFolder folder, Guid sessionId)
          {
              if (folder.Items == null) return null;
              
              foreach (var item in folder.Items)
              {
                  // Check if the current item is the session we're looking for
                  if (item is SessionModel session && session.Id == sessionId)
                  {
                      return session;
                  }
                  
                  // If it's a subfolder, search recursively
                  if (item is SessionFolder subFolder)
                  {
                      var result = FindSessionInFolder(subFolder, sessionId);
                      if (result != null)
                          return result;
                  }
              }
  
              return null;
          }
  
          /// <summary>
          /// Changes sessions in place. Each session receives the dictionary's own list instance,
          /// not a copy, and sessions with no entry get a new empty list.
          /// </summary>
          private void PopulateDevicesInFolder(SessionFolder folder, Dictionary<Guid, List<DeviceInfoState>> devicesBySession)
          {
              if (folder.Items == null) return;
              
              foreach (var item in folder.Items)
              {
                  // Check if the current item is a session that needs devices populated
                  if (item is SessionModel session)
                  {
                      if (devicesBySession.TryGetValue(session.Id, out var devs))
                          session.Devices = devs;
                      else
                          session.Devices = new List<DeviceInfoState>();
                  }
                  // If it's a subfolder, populate devices recursively
                  else if (item is SessionFolder subFolder)
                  {
                      PopulateDevicesInFolder(subFolder, devicesBySession);
                  }
              }
          }
  
          /// <summary>
          /// Returns an empty list rather than null when both query paths fail. Exceptions other
          /// than InvalidCastException from the typed query propagate to Load's outer catch.
          /// </summary>
          private List<DeviceInfoState> SafeGetDevices(ILiteCollection<DeviceInfoState> deviceCollection, Guid sessionId)
          {
              var devices = new List<DeviceInfoState>();
              try
              {
                  // The assignment happens only after ToList finishes, so a cast failure during
                  // enumeration leaves the list empty for the fallback.
                  devices = deviceCollection.Find(d => d.SessionId == sessionId && d.SchemaVersion == 1).ToList();
              }
              catch (InvalidCastException)
              {
                  // Falls back to raw BsonDocuments when typed mapping throws
                  // InvalidCastException. Each document is then mapped separately, so only the
                  // documents that fail are lost.
                  try
                  {
                      // The @0 and @1 parameters bind the session id and schema version 1,
                      // matching the typed filter.
                      var docs = deviceCollection.Query()
                          .Where("SessionId = @0 AND SchemaVersion = @1", sessionId, 1)
                          .ToDocuments()
                          .ToList();
                      foreach (var doc in docs)
                      {
                          try
                          {
                              var deviceState = BsonMapper.Global.ToObject<DeviceInfoState>(doc);
                              devices.Add(deviceState);
                          }
                          catch (Exception ex)
                          {
                              // The message uses the raw document's _id, since the failed document
                              // has no typed object to name.
                              _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                              {
                                  Exception = ex,
                                  Details =
                                      $"Failed to deserialize device document with Id '{doc["_id"]}' for session '{sessionId}'.",
                                  Title = "SessionFileReader Corrupt device document"
                              });
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                      {
                          Exception = ex,
                          Details = $"Failed to query devices for session '{sessionId}'.",
                          Title = "SessionFileReader Device query failed"
                      });
                  }
              }
              return devices;
          }
  
          /// <summary>
          /// Groups SchemaVersion 1 devices by SessionId. For example, A (s1), B (s2) and C (s1)
          /// give s1 → [A, C] and s2 → [B]. Exceptions other than InvalidCastException propagate to
          /// GetTree's outer catch.
          /// </summary>
          private Dictionary<Guid, List<DeviceInfoState>> SafeGetAllDevicesBySession(ILiteCollection<DeviceInfoState> deviceCollection)
          {
              var result = new Dictionary<Guid, List<DeviceInfoState>>();
              try
              {
                  // Find is enumerated lazily by the loop below, so a cast failure can occur
                  // partway through grouping.
                  var allDevices = deviceCollection.Find(d => d.SchemaVersion == 1);
                  foreach (var device in allDevices)
                  {
                      if (!result.TryGetValue(device.SessionId, out var list))
                      {
                          list = new List<DeviceInfoState>();
                          result[device.SessionId] = list;
                      }
                      list.Add(device);
                  }
              }
              catch (InvalidCastException)
              {
                  try
                  {
                      // Clearing discards any groups built before the typed enumeration failed, so
                      // those devices are not added twice by the fallback.
                      result.Clear();
                      var docs = deviceCollection.Query()
                          .Where("SchemaVersion = @0", 1)
                          .ToDocuments()
                          .ToList();
                      foreach (var doc in docs)
                      {
                          try
                          {
                              var device = BsonMapper.Global.ToObject<DeviceInfoState>(doc);
                              if (!result.TryGetValue(device.SessionId, out var list))
                              {
                                  list = new List<DeviceInfoState>();
                                  result[device.SessionId] = list;
                              }
                              list.Add(device);
                          }
                          catch (Exception ex)
                          {
                              // A corrupt document is logged and skipped, and grouping continues
                              // with the rest.
                              _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                              {
                                  Exception = ex,
                                  Details = $"Failed to deserialize device document with Id '{doc["_id"]}' during batch load.",
                                  Title = "SessionFileReader Corrupt device document"
                              });
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      // The documents are materialized before the loop, so a query failure here
                      // leaves the map empty. Every session then receives an empty device list.
                      _eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
                      {
                          Exception = ex,
                          Details = "Failed to batch query all devices.",
                          Title = "SessionFileReader Device batch query failed"
                      });
                  }
              }
              return result;
          }
      }
  }
