/*
 * Wraps one LiteDB-backed user preset library file behind many interfaces. Preset and folder reads
 * and writes each build a small single-purpose provider and hand it the shared `_connection`. For
 * crash recovery, `FetchProviders` keeps a private "provisional" copy of a preset and its text
 * notes in separate collections. The returned recovery provider autosaves edits into that copy.
 * `FetchKeyList` lists the altered copies and `Clear` removes them. File-level operations (copy,
 * manuscript creation, delete) switch `IsReady` off, which raises the `NotReady` and `Ready`
 * events. Both delete paths end with `_connection` set to null and the library removed from the
 * discovered-library list.
 */
using LiteDB;
using Daltetia.Data;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
	[DebuggerDisplay("User Library {LibraryId,nq}, Path: {_connection.Path, nq}")]
	sealed class UserDriveModulePresetLibraryRepo : IDriveModulePresetLibraryConnection, IUserDriveModulePresetLibraryProvider, IDisposable, IPresetLibraryRemovable, IPresetLibraryReadOnly, IDriveModulePresetLibraryAmendable, IProvisionalPresetRepositoryProvider, IDriveModulePresetLibraryAuthorisationProvider, IDriveModulePresetLibraryPublishable
	{
		bool _disposed;
		/// <summary>
		/// Owned by `_dblifeTime` and set to null once the library file is deleted; some members
		/// check for null or a null `Db` before using it.
		/// </summary>
		LiteDbConnection _connection;
		/// <summary>
		/// Starts true in the constructor; only the `IsReady` setter changes it.
		/// </summary>
		bool _isReady;
		EventHandler _readyEvent;
		EventHandler _notReadyEvent;
		readonly ExportFactory<Daltetia.Database.ISecureLiteDatabaseProvider> _dbFactory;
		/// <summary>
		/// Lifetime of the connection export; disposed in `Dispose` after the connection itself.
		/// </summary>
		readonly ExportLifetimeContext<LiteDbConnection> _dblifeTime;
		readonly ExportFactory<RepoUniversalGuard> _universalGuardFactory;
		readonly IAmendDiscoveredPresetLibraryEntries _libraries;
		/// <summary>
		/// Guards only the `Ready`/`NotReady` handler lists.
		/// </summary>
		readonly object _padlock;

		public UserDriveModulePresetLibraryRepo(ExportFactory<RepoUniversalGuard> universalGuardFactory,ExportLifetimeContext<LiteDbConnection> dblifeTime,  ExportFactory<ISecureLiteDatabaseProvider> dbFactory, IDiscoveredPresetLibraries discoveredLibraries)
		{
			_dbFactory = dbFactory;
			_dblifeTime = dblifeTime;
			_connection = _dblifeTime.Value;
			_universalGuardFactory = universalGuardFactory;
			// The cast throws `InvalidCastException` if the supplied discovered-library object
			// does not also implement the amend interface.
			_libraries = (IAmendDiscoveredPresetLibraryEntries) discoveredLibraries;
			_padlock = new object();
			_isReady = true;
		}



		public string FilePath
		{
			get { return _connection.Path; }
		}

		public Guid LibraryId { get; internal set; }

		public string Info { get; internal set; }

		public bool ReadOnly { get; internal set; }

		public RepositoryConstraints Constraints { get; internal set; }

		/// <summary>
		/// Any read of this property throws, whatever the state.
		/// </summary>
		object IProvisionalPresetRepositoryProvider.SyncObject
		{
			get { throw new NotSupportedException(); }
		}

		int IProvisionalPresetRepositoryProvider.Count
		{
			// Counts only provisional copies flagged as altered; copies created by
			// `FetchProviders` but never edited are not counted.
			get
			{
				return _connection.ProvisionalPresets.Count(i => i.IsAltered);
			}
		}

		public bool IsReadOnly
		{
			get { return ReadOnly; }
		}

		public IDriveModuleLibraryPreset FetchById(int id)
		{
			RetrieveDriveModulePresetProvider r = new RetrieveDriveModulePresetProvider();
			return r.Fetch(_connection, id);
		}

		/// <summary>
		/// Builds the folder tree, then stamps it with the creation date from the user library info
		/// document. Setting `Provider` lets the tree refer back to this repository.
		/// </summary>
		public RootFolder FetchFolderTree()
		{
			RetrieveRootFolderTreeProvider op = new RetrieveRootFolderTreeProvider();
			RootFolder f = op.Fetch(_connection);
			UserLibraryInfoLiteDb userInfo = op.FetchUserInfo(_connection);
			f._createdOn = userInfo.CreatedOn;
			f.Provider = this;
			return f;
		}

		/// <summary>
		/// Rejects a null preset and a preset without output channels before anything is written.
		/// </summary>
		public IDriveModuleLibraryPreset Insert(NewDriveModuleLibraryPreset config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			if (!config.OutputChannels.Any())
			{
				throw new ArgumentException(Properties.Resources.OutputChannelsExpected);
			}

			InsertDriveModulePresetProvider op = new InsertDriveModulePresetProvider();
			return op.Insert(_connection, config);
		}

		/// <summary>
		/// Returns silently instead of throwing when the library has been deleted or closed.
		/// </summary>
		public void Update(RootFolder folder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			var conn = _connection;
			if (conn?.Db == null)
			{
				return;
			}

			UpdateFoldersProvider ufp = new UpdateFoldersProvider();
			ufp.Update(conn, folder);
		}

		public void Update(IDriveModuleLibraryPreset config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}

			if (!config.OutputChannels.Any())
			{
				throw new ArgumentException(Properties.Resources.OutputChannelsExpected, "config");
			}

			// Only the concrete `DriveModuleLibraryPreset` type is accepted; any other
			// implementation throws `InvalidCastException` here.
			var c = (DriveModuleLibraryPreset)config;
			UpdateDriveModulePresetProvider r = new UpdateDriveModulePresetProvider();
			r.Update(_connection, c);
		}

		public int CopyPreset(int id)
		{
			RetrieveDriveModulePresetProvider r = new RetrieveDriveModulePresetProvider();
			DriveModuleLibraryPreset d = r.Fetch(_connection, id);
			// The copy is placed in the same slot number as the source preset.
			return CopyPreset(d, d.SlotNumber);
		}

		public int CopyPreset(IDriveModuleLibraryPreset preset, int slotNumber)
		{
			CopyNewDriveModulePresetProvider cp = new CopyNewDriveModulePresetProvider();
			return cp.Copy(_connection, preset, slotNumber);
		}


		/// <summary>
		/// Raises `NotReady` first, then closes the connection before deleting its file. Finally it
		/// drops this repository from the discovered libraries.
		/// </summary>
		public void PermanentlyDelete()
		{
			IsReady = false;
			_connection.Dispose();
			File.Delete(_connection.Path);
			_connection = null;
			_libraries.Remove(this);
		}

		public void MoveToRecycleBin()
		{
			IsReady = false;
			_connection.DisposeOf();
			// Sends the file to the recycle bin rather than deleting it, showing only error
			// dialogs.
			Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(_connection.Path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
			_connection = null;
			_libraries.Remove(this);
		}

		/// <summary>
		/// Runs at most once because of `_disposed`; the connection is skipped when a delete has
		/// already set it to null.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.

				if (disposing)
				{

					if (_connection != null)
					{
						_connection.DisposeOf();
					}
					_dblifeTime.DisposeOf();
				}


				// Note disposing has been done.
				_disposed = true;

			}

		}

		public void Dispose()
		{
			// Dispose of unmanaged resources.
			Dispose(true);
		}


		/// <summary>
		/// Returns a recovery provider for the preset and one for its attachments, both backed by
		/// provisional collections. A missing preset throws, with the database path and the
		/// requested id added to the exception's `Data`.
		/// </summary>
		Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider> IProvisionalPresetRepositoryProvider.FetchProviders(int presetId)
		{
			var pm = _connection.Presets.FindById(presetId);
			if (pm == null)
			{
				var ex = new DriveModuleLibraryPresetNotFoundExeception();
				ex.Data.Add(Resources.DbFileName, _connection.Path);
				ex.Data.Add(Resources.KeyValueName, presetId);
				throw ex;
			}

			var side = new DriveModuleLibraryPresetLiteDbConverter();
			var recoveryFac = new ProvisionalAttachmentsRecoveryProviderFactory();
			// Keeps the look-up of an existing provisional copy and the insert of a new one
			// together for every caller locking the same connection.
			lock (_connection)
			{
				var nacent = _connection.ProvisionalPresets.FindById(presetId);
				// An existing copy is reused with its stored `IsAltered` flag and its provisional
				// attachments info, so unsaved edits from an earlier session are recovered.
				if (nacent != null) { return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>(ProviderFrom(side.ToExternalPreset(nacent.Preset, _connection), nacent.IsAltered), recoveryFac.Create(_connection.ProvisionalPresetsAttachmentsInfo.FindById(presetId), _connection)); }
				var nacentModel = new ProvisionalPresetLiteDb
				{
					Id = presetId,
					IsAltered = false,
					UpdatedOn = DateTime.Now,
					Preset = pm
				};
				var att = _connection.PresetAttachmentsInfo.FindById(presetId);
				//Create a private copy for recovery
				_connection.ProvisionalPresets.Insert(nacentModel);
				var recoveryInfo = new ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb
				{
					IsAltered = false,
					Attachments = att.Attachments,
					PresetId = presetId
				};
				var success = _connection.ProvisionalPresetsAttachmentsInfo.Upsert(recoveryInfo);

				// Each attachment's note content is duplicated into the provisional note
				// collection under the same id. Any attachment type other than `TextNote` throws,
				// and the provisional preset inserted above is left in place.
				foreach (var a in att.Attachments)
				{
					switch (a.PresetType)
					{
						case PresetAttachmentType.TextNote:
							var note = _connection.PresetNoteAttachments.FindById(a.ResourceId);
							_connection.ProvisionalPresetNoteAttachments.Upsert(new ProvisionalNoteAttachmentLiteDb
							{
								Content = note.Content,
								Id = note.Id
							});

							break;
						default:
							throw new InvalidOperationException();
					}
				}

				return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>(ProviderFrom(side.ToExternalPreset(pm, _connection), false), recoveryFac.Create(recoveryInfo, _connection));
			}
		}

		/// <summary>
		/// Prefers the provisional copy, so callers see unsaved edits. It falls back to the
		/// committed preset. It throws `ObjectDisposedException` once the library is deleted or
		/// closed, and `InvalidOperationException` if neither record exists.
		/// </summary>
		IDriveModuleLibraryPreset IProvisionalPresetRepositoryProvider.FetchCurrent(int presetId)
		{
			var cn = _connection;
			if (cn?.Db == null)
			{
				throw new ObjectDisposedException("UserDriveModulePresetLibraryRepo", "The preset library has been deleted or closed");
			}

			ProvisionalPresetLiteDb pm = cn.ProvisionalPresets.FindById(presetId);
			if (pm != null)
			{
				var side = new DriveModuleLibraryPresetLiteDbConverter();
				return side.ToExternalPreset(pm.Preset, cn);
			}

			DriveModuleLibraryPresetLiteDb m = cn.Presets.FindById(presetId);
			if (m != null)
			{
				var side = new DriveModuleLibraryPresetLiteDbConverter();
				return side.ToExternalPreset(m, cn);
			}

			throw new InvalidOperationException("Preset missing");
		}


		IProvisionalDriveModuleLibraryPresetRecoveryProvider ProviderFrom(DriveModuleLibraryPreset source, bool isAlteredInitialValue)
		{
			var recprov = new UserProvisionalDriveModuleLibraryPresetRecoveryProvider
			{
				IsAltered = isAlteredInitialValue,
				_syncObject = new object(),
				_connection = _connection,
				Preset = source,
				UpdatedOn = DateTime.Now,
				UniversalGuardFactory = _universalGuardFactory
			};
			// Due time and period of -1 create the timer disabled; it only fires after the
			// provider's `Store` arms it.
			recprov._autoSaveTimer = new Timer(recprov.ProvisionalSave, -1, -1, -1);
			return recprov;
		}

		/// <summary>
		/// Removes every provisional preset, the provisional notes named in both the current and
		/// the deleted attachment lists, and the provisional attachments info. `ToList` takes a
		/// snapshot before the loop starts deleting.
		/// </summary>
		void IProvisionalPresetRepositoryProvider.Clear()
		{
			var pms = _connection.ProvisionalPresets.FindAll();
			pms.ToList().ForEach(i =>
			{
				_connection.ProvisionalPresets.Delete(i.Id);
				//Delete Attachments
				var nacentAtt = _connection.ProvisionalPresetsAttachmentsInfo.FindById(i.Id);
				if (nacentAtt != null)
				{
					nacentAtt.Attachments?.ToList().ForEach(a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
					nacentAtt.DeletedAttachments?.ToList().ForEach(a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
				}
				_connection.ProvisionalPresetsAttachmentsInfo.Delete(i.Id);
			});
		}

		List<int> IProvisionalPresetRepositoryProvider.FetchKeyList()
		{
			// Presets count as changed when either the preset copy or its attachments are altered.
			// `Union` removes ids flagged in both: [3, 5] and [5, 7] give [3, 5, 7].
			var keys = _connection.ProvisionalPresets.Find(i => i.IsAltered).Select(i => i.Id).ToList();
			var attKeys = _connection.ProvisionalPresetsAttachmentsInfo.Find(i => i.IsAltered).Select(i=>i.PresetId).ToList();
			return keys.Union(attKeys).ToList();
		}

		/// <summary>
		/// Checks run in order and the first failure sets `reason`; on success `reason` is the
		/// empty string. A device with no OEM brand id fails even when it is authenticated.
		/// </summary>
		public bool CanInsertOrUpdate(IDriveModule module, out string reason)
		{
			reason = String.Empty;
			if (module == null || module.SourceDevice == null || module.SourceDevice.DeviceInfo == null)
			{
				reason = "Unknown device";
				return false;
			}
			if(!module.Outputs.Any())
			{
				reason = "At least 1 output channel expected";
				return false;

			}
			var devinfo = module.SourceDevice.DeviceInfo;
			if (!devinfo.IsAuthenticated || String.IsNullOrEmpty(devinfo.OemBrandId))
			{
				reason = "Authenticated device expected";
				return false;
			}

			return true;
		}

		public event EventHandler Ready
		{
			// Locking `_padlock` stops concurrent subscribe and unsubscribe calls from overwriting
			// each other's handler list.
			add
			{
				lock (_padlock)
				{
					_readyEvent += value;
				}
			}
			remove
			{
				lock (_padlock)
				{
					_readyEvent -= value;
				}
			}
		}

		public event EventHandler NotReady
		{
			add
			{
				lock (_padlock)
				{
					_notReadyEvent += value;
				}
			}
			remove
			{
				lock (_padlock)
				{
					_notReadyEvent -= value;
				}
			}
		}

		public bool IsReady
		{
			get { return _isReady; }
			// Events fire only on a real change of state: false then true raises `NotReady` then
			// `Ready`, while setting false twice raises `NotReady` once.
			private set
			{
				if (_isReady != value)
				{
					_isReady = value;
					if (_isReady)
					{
						MulticastEventer.CallAllAndCatch(_readyEvent, this);
					}
					else
					{
						MulticastEventer.CallAllAndCatch(_notReadyEvent, this);
					}
				}
			}
		}

		public void CopyTo(string destinationFilePath)
		{
			IsReady = false;
			try
			{
				// The `finally` restores readiness even when the copy throws.
				_connection.CopyTo(destinationFilePath);
			}
			finally
			{
				IsReady = true;
			}
		}

		/// <summary>
		/// The manuscript gets a fresh repository id and a temp file copy of this library. On any
		/// failure readiness is restored and the temp file is deleted on a best-effort basis, with
		/// delete errors ignored. The original exception is then rethrown.
		/// </summary>
		public async Task<IPresetLibraryManuscript> CreateManuscript(string repositoryName, string companyName,
			string versionNumber, string companyUrl, IConvertPresetRepoProvider convertPresetRepoProvider)
		{
			IsReady = false;
			string tmp = String.Empty;
			try
			{
				tmp = Path.GetTempFileName();
				var manuscript = new PresetLibraryManuscript
				{
					RepositoryId = Guid.NewGuid(),
					FilePath = tmp,
					Source = this,
					RepositoryName = repositoryName,
					CompanyName = companyName,
					VersionNo = versionNumber
				};

				manuscript.Connection = await CreateConnection(tmp, manuscript);
				IsReady = true;
				return manuscript;
			}
			catch (Exception)
			{
				IsReady = true;
				try
				{
					File.Delete(tmp);
				}
				catch
				{
				}
				throw;
			}
		}

		/// <summary>
		/// Copies the library file on a thread-pool thread and opens the copy through a per-call
		/// secure database provider export. The export is disposed right after opening. The copy's
		/// user info is replaced, and its root folder is renamed to the repository name.
		/// </summary>
		async Task<ILiteDatabase> CreateConnection(string tmp, PresetLibraryManuscript manuscript)
		{
			await Task.Run(() => File.Copy(_connection.Path, tmp, true));
			ILiteDatabase publicLibDb;

			using (var ltc = _dbFactory.CreateExport())
			{
				publicLibDb = ltc.Value.Open(tmp);
		
			}
		

			//Replace LibraryInfo
			var libInfo = publicLibDb.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo)
				.FindAll().First();
			publicLibDb.DropCollection(Resources.UserLibraryInfo);


			//Update Folders
			var rp = new RetrieveRootFolderTreeProvider();
			RootFolder root = rp.Fetch(publicLibDb);
			MasterLibraryInfoLiteDb info = rp.FetchMasterInfo(publicLibDb);
			root.Name = manuscript.RepositoryName;
			// Uses the master info's creation date when present, otherwise the current time.
			root._createdOn = info?.CreatedOn ?? DateTime.Now;
			//Commit
			var up = new UpdateFoldersProvider();
			up.Update(publicLibDb, root);


			var publicLibInfo = new UserLibraryInfoLiteDb
			{
				CreatedOn = DateTime.Now,
				MachineName = Environment.MachineName,
				RepositoryId = manuscript.RepositoryId,
				UserName = Environment.UserName
			};

			// If the upsert reports failure, the opened copy is disposed before throwing, so the
			// caller receives no handle.
			var success = publicLibDb.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo).Upsert(publicLibInfo);
			if (!success)
			{
				publicLibDb.Dispose();
				throw new DriveModuleLibraryException(Resources.FailedToInsertLibraryInfoDoc);
			}

			return publicLibDb;


		}

		/// <summary>
		/// Skips all database work when the cached flag already matches. It reads the info document
		/// with id 1 and writes only if the stored flag differs, then caches the new value.
		/// </summary>
		public void SetReadOnly(bool flag)
		{
			if (ReadOnly == flag)
			{
				return;
			}

			var coll = _connection.Db.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo);
			var info = coll.FindById(1);
			if (info.ReadOnly != flag)
			{
				info.ReadOnly = flag;
				coll.Update(info);
			}
			ReadOnly = flag;
		}



	}
}
