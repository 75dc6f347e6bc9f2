/*
 * Wraps one LiteDB library file that holds a user's drive module presets. Each fetch, insert,
 * update or copy builds a short-lived provider for that call and hands it the shared _connection.
 * Provisional edits live in separate collections of the same database: FetchProviders seeds them
 * from the saved preset on first use, FetchCurrent prefers them over saved rows, FetchKeyList and
 * Count report altered entries, and Clear removes them. IsReady goes false while the file is
 * copied or deleted, and changes raise Ready or NotReady. PermanentlyDelete and MoveToRecycleBin
 * set _connection to null and remove this repo from the discovered libraries, so members that read
 * _connection cannot be used after either call.
 */
namespace Daltetia.ModuleConfig.Providers
{
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.Events;
    using Daltetia.IO;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.VisualBasic.FileIO;
    using Daltetia.Database;

    /// <summary>
    /// Repository of presets in a user-downloadable library
    /// </summary>
    [DebuggerDisplay("User Library {LibraryId,nq}, Path: {_connection.Path, nq}")]
    internal sealed class UserDriveModulePresetLibraryRepo : IDriveModulePresetLibraryConnection, 
        IUserDriveModulePresetLibraryProvider, IDisposable, IPresetLibraryRemovable, 
        IPresetLibraryReadOnly, IDriveModulePresetLibraryAmendable, IProvisionalPresetRepositoryProvider,
        IDriveModulePresetLibraryAuthorisationProvider, IDriveModulePresetLibraryPublishable
    {
        #region Private Fields

        /// <summary>
        /// Makes repeated Dispose calls no-ops, so the connection and its lifetime context are
        /// released at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Taken from _dblifeTime.Value in the constructor; the two deletion methods dispose it and
        /// then set it to null.
        /// </summary>
        private LiteDbConnection _connection;

        /// <summary>
        /// Backing field for IsReady; the constructor sets it to true, so a new repo starts ready
        /// without raising Ready.
        /// </summary>
        private bool _isReady;

        /// <summary>
        /// Serialises add and remove on the two handler fields below.
        /// </summary>
        private object _padlock;

        private EventHandler _readyEvent;
        
        private EventHandler _notReadyEvent;

        /// <summary>
        /// Used only by CreateConnection, to open the temporary copy made for a manuscript.
        /// </summary>
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;

        /// <summary>
        /// Owns the export that supplies _connection and is disposed together with it in Dispose.
        /// </summary>
        private readonly ExportLifetimeContext<LiteDbConnection> _dblifeTime;

        /// <summary>
        /// Passed on to every provisional recovery provider built in ProviderFrom.
        /// </summary>
        private readonly ExportFactory<RepoUniversalGuard> _universalGuardFactory;

        /// <summary>
        /// The discovered-library list this repo removes itself from when its file is deleted or
        /// recycled.
        /// </summary>
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// The discoveredLibraries argument is cast to IAmendDiscoveredPresetLibraryEntries, so an
        /// object that does not implement that interface throws InvalidCastException here.
        /// </summary>
        public UserDriveModulePresetLibraryRepo(
            ExportFactory<RepoUniversalGuard> universalGuardFactory,
            ExportLifetimeContext<LiteDbConnection> dblifeTime,
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            IDiscoveredPresetLibraries discoveredLibraries)
        {
            _dbFactory = dbFactory;
            _dblifeTime = dblifeTime;
            _connection = _dblifeTime.Value;
            _universalGuardFactory = universalGuardFactory;
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredLibraries;
            _padlock = new object();
            _isReady = true;
        }

        #endregion Constructors

        #region Public Properties

        // Interface Implementation
        public string FilePath { get { return _connection.Path; } }

        public Guid LibraryId { get; internal set; }

        public string Info { get; internal set; }

        /// <summary>
        /// Cached flag that SetReadOnly keeps in step with the stored user-library record;
        /// IsReadOnly returns it.
        /// </summary>
        public bool ReadOnly { get; internal set; }

        public RepositoryConstraints Constraints { get; internal set; }

        #endregion Public Properties

        #region Public Methods

        //Interface implementation
        public IDriveModuleLibraryPreset FetchById(int id)
        {
            RetrieveDriveModulePresetProvider fetcher = new RetrieveDriveModulePresetProvider();
            DriveModuleLibraryPreset r = fetcher.Fetch(_connection, id);
            return r;
        }

        //Interface implementation
        public RootFolder FetchFolderTree()
        {
            RetrieveRootFolderTreeProvider rp = new RetrieveRootFolderTreeProvider();
            // The folder tree and the user-library record are read separately; the record supplies
            // the creation date, and Provider is set to this repo so the returned tree refers back
            // to the library it came from.
            RootFolder rt = rp.Fetch(_connection);            
            UserLibraryInfoLiteDb ui = rp.FetchUserInfo(_connection);
            rt._createdOn = ui.CreatedOn;
            rt.Provider = this;
            return rt;
        }

        // Interface Implementation
        public IDriveModuleLibraryPreset Insert(NewDriveModuleLibraryPreset config)
        {
            if (config == null) throw new ArgumentNullException("config");
            // A preset with no output channels is rejected before anything is written;
            // Update(IDriveModuleLibraryPreset) applies the same rule.
            if (config.OutputChannels.Any() == false) throw new ArgumentException(Properties.Resources.OutputChannelsExpected);

            InsertDriveModulePresetProvider p = new InsertDriveModulePresetProvider();
            IDriveModuleLibraryPreset i = p.Insert(_connection, config);
            return i;
        }

        // Interface Implementation
        public void Update(RootFolder folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");

            UpdateFoldersProvider updater = new UpdateFoldersProvider();
            updater.Update(_connection, folder);
        }

        // Interface Implementation
        public void Update(IDriveModuleLibraryPreset config)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (config.OutputChannels.Any() == false) throw new ArgumentException(Properties.Resources.OutputChannelsExpected, "config");

            // Only DriveModuleLibraryPreset instances are accepted; any other implementation of
            // the interface throws InvalidCastException here.
            DriveModuleLibraryPreset config2 = (DriveModuleLibraryPreset)config;
            UpdateDriveModulePresetProvider u = new UpdateDriveModulePresetProvider();
            u.Update(_connection, config2);
        }

        // Interface Implementation
        public int CopyPreset(int id)
        {
            RetrieveDriveModulePresetProvider fetcher = new RetrieveDriveModulePresetProvider();
            DriveModuleLibraryPreset existing = fetcher.Fetch(_connection, id);
            // The copy keeps the slot number of the preset it was made from.
            int newPresetId = this.CopyPreset(existing, existing.SlotNumber);            
            return newPresetId;
        }

        // Interface Implementation
        public int CopyPreset(IDriveModuleLibraryPreset preset, int slotNumber)
        {
            CopyNewDriveModulePresetProvider p = new CopyNewDriveModulePresetProvider();
            int newId = p.Copy(_connection, preset, slotNumber);
            return newId;
        }

        // Interface Implementation
        public void PermanentlyDelete()
        {
            // NotReady is raised first so subscribers stop using the repo; the connection is
            // disposed before the file is deleted, and its Path is still read afterwards because
            // _connection is only nulled later.
            this.IsReady = false;
            _connection.Dispose();
            File.Delete(_connection.Path);
            _connection = null;
            _libraries.Remove(this);
        }

        // Interface Implementation
        public void MoveToRecycleBin()
        {
            this.IsReady = false;
            _connection.DisposeOf();  
            // Sends the file to the recycle bin through the Visual Basic file-system API, showing
            // only error dialogs rather than a confirmation.
            FileSystem.DeleteFile(_connection.Path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            _connection = null;
            _libraries.Remove(this);
        }

        /// <summary>
        /// Managed resources are released only when disposing is true, which is the only value the
        /// public Dispose passes.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {                    
                    _connection.DisposeOf();
                    _dblifeTime.DisposeOf();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #region Transient Updates
        /// <summary>
        /// Returns a preset recovery provider and an attachments recovery provider for a saved
        /// preset. If the preset is missing, it throws a not-found exception that carries the file
        /// path and the key in Data. On the first call for an id it snapshots the saved preset and
        /// its attachments into the provisional collections; later calls reuse that snapshot
        /// together with its stored IsAltered flag.
        /// </summary>
        Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider> IProvisionalPresetRepositoryProvider.FetchProviders(int presetId)
        {
            var sPreset = _connection.Presets.FindById(presetId);
            if (sPreset == null)
            {
                DriveModuleLibraryPresetNotFoundExeception ex2 = new DriveModuleLibraryPresetNotFoundExeception();
                ex2.Data.Add(Properties.Resources.DbFileName, _connection.Path);
                ex2.Data.Add(Properties.Resources.KeyValueName, presetId);
                throw ex2;
            }
            DriveModuleLibraryPresetLiteDbConverter cvLiteDb = new DriveModuleLibraryPresetLiteDbConverter();
            ProvisionalAttachmentsRecoveryProviderFactory fac = new ProvisionalAttachmentsRecoveryProviderFactory();
            // The lookup and the insert below run under one lock, so two callers for the same id
            // cannot both seed a provisional copy.
            lock (_connection)
            {
                var existingPrvPreset = _connection.ProvisionalPresets.FindById(presetId);

                if (existingPrvPreset != null)
                {
                    return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>
                        (ProviderFrom(cvLiteDb.ToExternalPreset(existingPrvPreset.Preset, _connection), existingPrvPreset.IsAltered), fac.Create(_connection.ProvisionalPresetsAttachmentsInfo.FindById(presetId), _connection));
                }
                else
                {
                    // The first snapshot starts unaltered and holds the saved preset document
                    // itself.
                    ProvisionalPresetLiteDb newPrvPreLt = new ProvisionalPresetLiteDb()
                    {
                        Id = presetId,
                        IsAltered = false,
                        UpdatedOn = DateTime.Now,
                        Preset = sPreset
                    };
                    var liteDbAttachmentInfo = _connection.PresetAttachmentsInfo.FindById(presetId);
                    _connection.ProvisionalPresets.Insert(newPrvPreLt);

                    // Attachment info is copied with the same attachment list and the same preset
                    // id, and starts unaltered.
                    var presetAttInfo = new ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb()
                    {
                        IsAltered = false,
                        Attachments = liteDbAttachmentInfo.Attachments,
                        PresetId = presetId
                    };
                    var aBool = _connection.ProvisionalPresetsAttachmentsInfo.Upsert(presetAttInfo);
                    // Only note attachments can be copied; for each one its content is copied into
                    // the provisional note collection under the same id, and any other attachment
                    // type throws InvalidOperationException.
                    foreach (var attInfo in liteDbAttachmentInfo.Attachments)
                    {
                        switch (attInfo.PresetType)
                        {
                            case PresetAttachmentType.Note:
                                {
                                    NoteAttachmentLiteDb nLtDb = _connection.PresetNoteAttachments.FindById(attInfo.ResourceId);
                                    _connection.ProvisionalPresetNoteAttachments.Upsert(
                                        new ProvisionalNoteAttachmentLiteDb() { Content = nLtDb.Content, Id = nLtDb.Id });
                                }
                                break;
                            default:
                                throw new InvalidOperationException();
                        }
                    }

                    return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>
                        (ProviderFrom(cvLiteDb.ToExternalPreset(sPreset, _connection), false), fac.Create(presetAttInfo, _connection));
                }
            }
        }

        /// <summary>
        /// Returns the provisional copy when one exists, otherwise the saved preset; if neither is
        /// found it throws InvalidOperationException.
        /// </summary>
        IDriveModuleLibraryPreset IProvisionalPresetRepositoryProvider.FetchCurrent(int presetId)
        {
            var existingPrvPreset = _connection.ProvisionalPresets.FindById(presetId);
            if (existingPrvPreset != null)
            {
                DriveModuleLibraryPresetLiteDbConverter cvLiteDb = new DriveModuleLibraryPresetLiteDbConverter();
                return cvLiteDb.ToExternalPreset(existingPrvPreset.Preset, _connection);
            }
            else
            {
                var sPreset = _connection.Presets.FindById(presetId);
                if (sPreset != null)
                {
                    DriveModuleLibraryPresetLiteDbConverter cvLiteDb = new DriveModuleLibraryPresetLiteDbConverter();
                    return cvLiteDb.ToExternalPreset(sPreset, _connection);
                }
                else throw new InvalidOperationException("Preset missing");
            }
        }

        /// <summary>
        /// Builds a recovery provider that shares this repo's connection and guard factory and has
        /// its own sync object.
        /// </summary>
        private IProvisionalDriveModuleLibraryPresetRecoveryProvider ProviderFrom(DriveModuleLibraryPreset source, bool isAlteredInitialValue)
        {
            UserProvisionalDriveModuleLibraryPresetRecoveryProvider p = new UserProvisionalDriveModuleLibraryPresetRecoveryProvider()
            {
                IsAltered = isAlteredInitialValue,
                _syncObject = new object(),
                _connection = _connection,
                Preset = source,
                UpdatedOn = DateTime.Now,
                UniversalGuardFactory =_universalGuardFactory,
            };
            // The timer is created with dueTime and period of -1 (Timeout.Infinite), so
            // ProvisionalSave never runs until the provider reschedules the timer.
            p._autoSaveTimer = new Timer(p.ProvisionalSave, -1, -1, -1);
            return p;
        }

        /// <summary>
        /// Removes every provisional preset and, when present, its attachment info together with
        /// the provisional notes listed under both Attachments and DeletedAttachments.
        /// </summary>
        void IProvisionalPresetRepositoryProvider.Clear()
        {
            var allProvisional = _connection.ProvisionalPresets.FindAll();
            // ToList reads all results first, so the collection is not changed while it is still
            // being enumerated.
            allProvisional.ToList().ForEach(i =>
                {
                    _connection.ProvisionalPresets.Delete(i.Id);
                    var attSubject = _connection.ProvisionalPresetsAttachmentsInfo.FindById(i.Id);
                    if (attSubject != null)
                    {
                        if(attSubject.Attachments != null)
                        {
                            attSubject.Attachments.ToList().ForEach(
                                a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
                        }                        
                        if(attSubject.DeletedAttachments != null)
                        {
                            attSubject.DeletedAttachments.ToList().ForEach(
                                a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
                        }
                        _connection.ProvisionalPresetsAttachmentsInfo.Delete(i.Id);
                    }                    
                });
        }

        /// <summary>
        /// Returns the ids whose preset or whose attachments were altered; Union drops duplicates,
        /// so preset ids {3, 5} and attachment ids {5, 8} give {3, 5, 8}.
        /// </summary>
        List<int> IProvisionalPresetRepositoryProvider.FetchKeyList()
        {
            var list1 = _connection.ProvisionalPresets
                .Find(i => i.IsAltered).Select(i => i.Id).ToList();
            var list2 = _connection.ProvisionalPresetsAttachmentsInfo
                .Find(i => i.IsAltered).Select(i => i.PresetId).ToList();
            return list1.Union(list2).ToList();
        }
        #endregion

        public bool IsReadOnly { get { return this.ReadOnly; } }

        /// <summary>
        /// Counts only provisional presets marked altered and ignores altered attachments, so in
        /// the example above Count is 2 while FetchKeyList returns 3 ids.
        /// </summary>
        int IProvisionalPresetRepositoryProvider.Count
        {
            get
            {
                var i1 = _connection.ProvisionalPresets.Count(i => i.IsAltered);
                return i1;
            }
        }

        /// <summary>
        /// Checks are made in order and the first failure sets reason. For example, a module with
        /// outputs and an authenticated device but an empty OemBrandId gives "Authenticated device
        /// expected". On success reason is an empty string.
        /// </summary>
        public bool CanInsertOrUpdate(IDriveModule module, out string reason)
        {
            reason = string.Empty;
            if (module == null || module.SourceDevice == null || module.SourceDevice.DeviceInfo == null)
            {
                reason = "Unknown device"; return false;
            }
            else if (module.Outputs.Any() == false)
            {
                reason = "At least 1 output channel expected"; return false;
            }
            else
            {
                IDeviceInfo info = module.SourceDevice.DeviceInfo;
                if (!info.IsAuthenticated || string.IsNullOrEmpty(info.OemBrandId))
                {
                    reason = "Authenticated device expected"; return false;
                }
                else
                {
                    return true;
                }
            }
        }


        public event EventHandler Ready
        {
            add { lock (_padlock) { _readyEvent += value; } }
            remove { lock (_padlock) { _readyEvent -= value; } }
        }

        public event EventHandler NotReady
        {
            add { lock (_padlock) { _notReadyEvent += value; } }
            remove { lock (_padlock) { _notReadyEvent -= value; } }
        }

        /// <summary>
        /// Handlers run only on an actual change, so setting the same value twice raises nothing;
        /// CallAllAndCatch is used for each raise.
        /// </summary>
        public bool IsReady {
            get => _isReady;
            private set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    if (_isReady)
                    {
                        _readyEvent.CallAllAndCatch(this);
                    }
                    else
                    {
                        _notReadyEvent.CallAllAndCatch(this);
                    }
                }
            }
        }

        /// <summary>
        /// The finally block restores ready state and raises Ready even when the copy throws.
        /// </summary>
        public void CopyTo(string destinationFilePath)
        {
            IsReady = false;
            try
            {
                _connection.CopyTo(destinationFilePath);
            }
            finally
            {
                IsReady = true;
            }
        }

        /// <summary>
        /// Makes an editable copy of this library in a temporary file with a new repository GUID
        /// and returns it with an open connection. On any failure it raises Ready again, tries to
        /// delete the temporary file while ignoring errors from that delete, and rethrows the
        /// original exception.
        /// </summary>
        public async Task<IPresetLibraryManuscript> CreateManuscript(
            string repositoryName, string companyName, string versionNumber, string companyUrl,
            IConvertPresetRepoProvider convertPresetRepoProvider)
        {
            IsReady = false;
            string tmp = string.Empty;            
            try
            {
                tmp = Path.GetTempFileName();
                PresetLibraryManuscript manuscript = new PresetLibraryManuscript()
                {
                    RepositoryId = Guid.NewGuid(),                    
                    FilePath = tmp,
                    Source = this,
                    RepositoryName = repositoryName, 
                    CompanyName = companyName,
                    VersionNo = versionNumber,                    
                };
                manuscript.Connection = await this.CreateConnection(tmp, manuscript);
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
                catch //delete temp file which is no longer required
                {
                }
                throw;
            }
        }

        /// <summary>
        /// Copies the library file to tmp, overwriting it because Path.GetTempFileName has already
        /// created an empty file there. The factory export is disposed after Open, while the
        /// returned database stays open. The root folder is renamed to the repository name and
        /// dated from the master info, or from now when there is none. The user-library collection
        /// is then dropped and replaced by one record for the current user and machine with the
        /// manuscript's RepositoryId.
        /// </summary>
        private async Task<LiteDB.ILiteDatabase> CreateConnection(string tmp, PresetLibraryManuscript manuscript)
        {
            await Task.Run(() => System.IO.File.Copy(_connection.Path, tmp, true));
            LiteDB.ILiteDatabase newDrive;
            using (var ltc = _dbFactory.CreateExport())
            {
                newDrive = ltc.Value.Open(tmp);
            }
            // First throws InvalidOperationException if the copied file has no user-library
            // record, so a file without one cannot become a manuscript.
            var userLibinfo = newDrive.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo, LiteDB.BsonAutoId.ObjectId).FindAll().First();
            newDrive.DropCollection(Properties.Resources.UserLibraryInfo);

            RetrieveRootFolderTreeProvider rp = new RetrieveRootFolderTreeProvider();
            RootFolder root = rp.Fetch(newDrive);
            var info = rp.FetchMasterInfo(newDrive);
            root.Name = manuscript.RepositoryName;
            root._createdOn = info?.CreatedOn ?? DateTime.Now;            
            UpdateFoldersProvider up = new UpdateFoldersProvider();
            up.Update(newDrive, root);
            UserLibraryInfoLiteDb publicLibInfo = new UserLibraryInfoLiteDb()
            {
                CreatedOn = DateTime.Now,
                MachineName = Environment.MachineName,
                RepositoryId = manuscript.RepositoryId,
                UserName = Environment.UserName
            };
            bool success = newDrive.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo, LiteDB.BsonAutoId.ObjectId).Upsert(publicLibInfo);
            // If the new record cannot be written, the opened copy is disposed before throwing, so
            // no open handle is returned to the caller.
            if (!success)
            {
                newDrive.Dispose();
                throw new DriveModuleLibraryException(Properties.Resources.FailedToInsertLibraryInfoDoc);
            }
            return newDrive;
        }

        /// <summary>
        /// Does nothing when the cached flag already matches. Otherwise it reads the user-library
        /// record with id 1, writes to it only when the stored value differs, and then updates the
        /// cached flag.
        /// </summary>
        public void SetReadOnly(bool flag)
        {
            if (this.ReadOnly != flag)
            {
                LiteDB.ILiteCollection<UserLibraryInfoLiteDb> ui = _connection.Db.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo);
                UserLibraryInfoLiteDb dbObj = ui.FindById(1);

                if (dbObj.ReadOnly != flag)
                {
                    dbObj.ReadOnly = flag;
                    ui.Update(dbObj);
                }
                this.ReadOnly = flag;
            }
        }
        #endregion Public Methods
    }
}
