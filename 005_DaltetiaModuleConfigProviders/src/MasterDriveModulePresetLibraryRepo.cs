/*
 * Serves a master preset library stored in a LiteDB file. It fetches, inserts and updates presets
 * and folder trees, keeps provisional copies of presets being edited, deletes the library file,
 * and publishes versioned copies. Many operations first check that the current session user is an
 * OEM, and preset writes also pass a universal guard and a brand guard. Publishing copies the
 * database to a temporary file, optionally converts it, and stores a backup in a Versions folder
 * beside the library; PublicationInfos reads those backups back. IsReady drops to false while
 * publishing or copying, raising NotReady and then Ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using Daltetia.Database;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.ModuleConfig.Providers.Properties;
using Daltetia.Security;
using Timer = System.Threading.Timer;
using Daltetia.Session;

namespace Daltetia.ModuleConfig.Providers
{
    [DebuggerDisplay(@"Master Library {LibraryId,nq}, Path: {_connection.Path,nq}")]
    internal sealed class MasterDriveModulePresetLibraryRepo : IDriveModulePresetLibraryConnection,
        IMasterDriveModulePresetLibraryProvider, IDisposable, IPresetLibraryRemovable, IDriveModulePresetLibraryAmendable,
        IProvisionalPresetRepositoryProvider, IDriveModulePresetLibraryAuthorisationProvider, IDriveModulePresetLibraryPublishable
    {
        /// <summary>
        /// The open library database. PermanentlyDelete and MoveToRecycleBin set it to null once
        /// the file is gone.
        /// </summary>
        private LiteDbConnection _connection;

        private bool _disposed;
        private readonly ITemporaryFilesProvider _tempFileProvider;

        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        private readonly ExportLifetimeContext<LiteDbConnection> _dblifeTime;
        private readonly ExportFactory<RepoUniversalGuard> _universalGuardFactory;
        /// <summary>
        /// Created on the first Insert or Update of a preset, and disposed with this repository.
        /// </summary>
        private ExportLifetimeContext<RepoUniversalGuard> _universalGuard;
        /// <summary>
        /// Not assigned by the constructor. Insert, Update of a preset and CanInsertOrUpdate all
        /// call it, so it must be set before those are used.
        /// </summary>
        internal OemLibraryGuardProvider _brandGuard;

        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _libConnectorFac;

        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;
         private readonly ExportFactory<IFolderCountsProvider> _folderCountsProviderFactory;

        public MasterDriveModulePresetLibraryRepo(ExportFactory<RepoUniversalGuard> universalGuardFactory,
            ExportLifetimeContext<LiteDbConnection> dbLifeTime, ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> libConnectorFac,
            IDiscoveredPresetLibraries discoveredLibraries, ITemporaryFilesProvider tempFileProvider, ExportFactory<IFolderCountsProvider> folderCountsProviderFactory)
        {
            _tempFileProvider = tempFileProvider;
            _dbFactory = dbFactory;
            _dblifeTime = dbLifeTime;
            _connection = dbLifeTime.Value;
            _universalGuardFactory = universalGuardFactory;
            // The session event is static, so Dispose unsubscribes from it. Without that, the
            // static event would keep this instance reachable and still updating IsActive.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            IsActive = CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Oem;
            _libConnectorFac = libConnectorFac;
            // The cast throws InvalidCastException at construction if the discovered-libraries
            // object does not also implement IAmendDiscoveredPresetLibraryEntries.
            _libraries = (IAmendDiscoveredPresetLibraryEntries) discoveredLibraries;
            _folderCountsProviderFactory = folderCountsProviderFactory;
            _padlock = new object();
            // Setting the field directly bypasses the IsReady setter, so no Ready event is raised
            // during construction.
            _isReady = true;
        }

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender,
            SecuityPrincipalChangeEventArgs e)
        {
            // IsActive follows the user the session switches to: it is true only while that user
            // is an OEM.
            IsActive = e.ToUser.UserType == AuthorisedUserType.Oem;
        }

        #region IDriveModulePresetLibraryConnection Members

        public Guid LibraryId { get; internal set; }

        public bool IsActive { get; internal set; }

        public RepositoryConstraints Constraints { get; internal set; }

        public string Info { get; internal set; }

        public string FilePath
        {
            get { return _connection.Path; }
        }

        public string OemId { get; internal set; }

        /// <summary>
        /// Gate for OEM-only operations. For any other user it throws UnauthorizedAccessException,
        /// with the database path stored in Data under the DbFileName resource key.
        /// </summary>
        private void AssertPowerUser()
        {
            if (CurrentUserSecuityPrincipal.UserType == AuthorisedUserType.Oem) return;
            var ex = new UnauthorizedAccessException(Resources.InsufficientsRights);
            ex.Data.Add(Resources.DbFileName, _connection?.Path);
            throw ex;
        }

        public IDriveModuleLibraryPreset FetchById(int id)
        {
            AssertPowerUser();
            var provider = new RetrieveDriveModulePresetProvider();
            return provider.Fetch(_connection, id);
        }

        public RootFolder FetchFolderTree()
        {
            AssertPowerUser();
            var root = FetchFolderTree(_connection);
            // The static overload below does the loading. This overload adds the OEM check and
            // records this repository as the tree's Provider.
            root.Provider = this;
            return root;
        }

        /// <summary>
        /// Loads the folder tree and the library's master info from the same connection, then
        /// copies the master CreatedOn date onto the root.
        /// </summary>
        private static RootFolder FetchFolderTree(LiteDbConnection connection)
        {
            var liteDbProvider = new RetrieveRootFolderTreeProvider();
            var rootFolder = liteDbProvider.Fetch(connection);
            var info = liteDbProvider.FetchMasterInfo(connection);
            rootFolder._createdOn = info.CreatedOn;
            return rootFolder;
        }

        public IDriveModuleLibraryPreset Insert(NewDriveModuleLibraryPreset config)
        {
            // The universal guard is created on first use and reused by later inserts and updates.
            if (_universalGuard == null)
            {
                _universalGuard = _universalGuardFactory.CreateExport();
            }
            _universalGuard.Value.Assert(config, nameof(config));
            _brandGuard.Assert(config, nameof(config));
            config.Authorisation.AccountId = _connection.Info.AccountId;
            AssertPowerUser();
            var provider = new InsertDriveModulePresetProvider();
            // Before the preset is written, it is tagged with this library's repository id and
            // account id, both taken from the connection info.
            config.Authorisation.SourceRepositoryId = _connection.Info.RepositoryId;
            config.Authorisation.AccountId = _connection.Info.AccountId;
            return provider.Insert(_connection, config);
        }

        public void Update(RootFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            AssertPowerUser();
            var provider = new UpdateFoldersProvider();
            provider.Update(_connection, folder);
        }

        public void Update(IDriveModuleLibraryPreset config)
        {
            if (_universalGuard == null)
            {
                _universalGuard = _universalGuardFactory.CreateExport();
            }
            _universalGuard.Value.Assert(config, nameof(config));
            _brandGuard.Assert(config, nameof(config));
            config.Authorisation.AccountId = _connection.Info.AccountId;
            AssertPowerUser();
            // The cast needs the concrete DriveModuleLibraryPreset type; any other implementation
            // throws InvalidCastException.
            var src = (DriveModuleLibraryPreset) config;
            var provider = new UpdateDriveModulePresetProvider();
            provider.Update(_connection, src);
        }

        /// <summary>
        /// Closes the database before deleting its file, so the file is no longer held open. It
        /// then drops this repository from the discovered libraries. Afterwards _connection is
        /// null, so members that use it cannot be called.
        /// </summary>
        public void PermanentlyDelete()
        {
            _connection.Dispose();
            File.Delete(_connection.Path);
            _connection = null;
            _libraries.Remove(this);
        }

        /// <summary>
        /// Follows the same sequence as PermanentlyDelete, but sends the file to the recycle bin
        /// through the Visual Basic FileSystem helper, which shows only error dialogs.
        /// </summary>
        public void MoveToRecycleBin()
        {
            _connection.Dispose();
            FileSystem.DeleteFile(_connection.Path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            _connection = null;
            _libraries.Remove(this);
        }

        /// <summary>
        /// Copies a stored preset into the slot number it already has, using the overload below.
        /// </summary>
        public int CopyPreset(int id)
        {
            var provider = new RetrieveDriveModulePresetProvider();
            var preset = provider.Fetch(_connection, id);
            return CopyPreset(preset, preset.SlotNumber);
        }

        public int CopyPreset(IDriveModuleLibraryPreset preset, int slotNumber)
        {
            var provider = new CopyNewDriveModulePresetProvider();
            return provider.Copy(_connection, preset, slotNumber);
        }

        /// <summary>
        /// Discards every provisional preset. For each one it deletes the preset record, then the
        /// note attachments listed in both the current and deleted lists of its attachment info,
        /// then the attachment info itself, looked up by the same id.
        /// </summary>
        void IProvisionalPresetRepositoryProvider.Clear()
        {
            AssertPowerUser();
            var ids = _connection.ProvisionalPresets.FindAll();
            ids.ToList().ForEach(i =>
            {
                _connection.ProvisionalPresets.Delete(i.Id);
                var attcInf = _connection.ProvisionalPresetsAttachmentsInfo.FindById(i.Id);
                if (attcInf != null)
                {
                    if (attcInf.Attachments != null)
                    {
                        attcInf.Attachments.ToList().ForEach(a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
                    }
                    if (attcInf.DeletedAttachments != null)
                    {
                        attcInf.DeletedAttachments.ToList().ForEach(a => _connection.ProvisionalPresetNoteAttachments.Delete(a.Id));
                    }
                }
                _connection.ProvisionalPresetsAttachmentsInfo.Delete(i.Id);
            });
        }

        int IProvisionalPresetRepositoryProvider.Count
        {
            get
            {
                // Only provisional presets flagged IsAltered count as pending changes.
                return _connection.ProvisionalPresets.Count(i => i.IsAltered);
            }
        }

        object IProvisionalPresetRepositoryProvider.SyncObject
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Builds the publication list from backup files in the Versions folder. Returns an empty
        /// collection when that folder does not exist.
        /// </summary>
        public IEnumerable<PublicationInfo> PublicationInfos
        {
            get
            {
                var versionDirectory = VersionDirectory();
                var infos = new System.Collections.ObjectModel.Collection<PublicationInfo>();
                if (!versionDirectory.Exists) return infos;
                var files = FindVersionBackups(versionDirectory);
                using (var ltc = _libConnectorFac.CreateExport())
                using (var cntCountProviderLifeTime = _folderCountsProviderFactory.CreateExport())
                {
                foreach (var file in files)
                {
                    // Files that fail to open are skipped, and so are connections that are not
                    // master libraries. Each entry therefore comes from a master backup that could
                    // be opened.
                    if (ltc.Value.TryOpen(file.FullName, out var conn))
                    {
                        using (conn as IDisposable)
                        { 
                        if (conn is IMasterDriveModulePresetLibraryProvider provider)
                        {
                            // The preset count comes from parsing the backup's own folder tree.
                            var cntRes = cntCountProviderLifeTime.Value.Parse(provider.FetchFolderTree());
                            // Version is the file name with the library id removed and the dots at
                            // either end trimmed. For example, a backup named with the id followed
                            // by .2.1 gives 2.1.
                            var info = new PublicationInfo
                            {
                                Date = file.CreationTime,
                                    PresetCount = cntRes.PresetCount,
                                Size = file.Length,
                                Version = file.Name.Replace(TrimmedLibraryName, string.Empty).Trim('.'),
                                FilePath = file.FullName
                            };
                            infos.Add(info);
                        }
                    }
                }
                }
                }
                return infos;
            }
        }

        /// <summary>
        /// Matches every file directly in the Versions folder whose name starts with the library
        /// id.
        /// </summary>
        private FileInfo[] FindVersionBackups(DirectoryInfo versionDirectory)
        {
            var name = TrimmedLibraryName;
            return versionDirectory.GetFiles(name + "*", System.IO.SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// The library id as text with any braces trimmed. Each backup file name begins with it.
        /// </summary>
        private string TrimmedLibraryName
        {
            get { return LibraryId.ToString().Trim('{', '}'); }
        }

        /// <summary>
        /// If the library file is already in a folder named Versions, that folder is used;
        /// otherwise it is a Versions subfolder beside the file. A library in Libs gives
        /// Libs\Versions.
        /// </summary>
        private DirectoryInfo VersionDirectory()
        {
            var dir = Path.GetDirectoryName(FilePath);
            if (dir.EndsWith("Versions")) return new DirectoryInfo(dir);
            return new DirectoryInfo(Path.Combine(dir, "Versions"));
        }

        public string CurrentVersion
        {
            get
            {
                // Takes the version of the last entry, in the order the backup files were
                // returned, or null when there are no backups.
                return PublicationInfos?.LastOrDefault()?.Version;
            }
        }

        /// <summary>
        /// Copies the current library file to a backup named after the library id plus the version,
        /// overwriting any existing backup of that version.
        /// </summary>
        private void StoreVersion(string version)
        {
            var versionDirectory = VersionDirectory();
            var fileVersionPath = Path.Combine(versionDirectory.FullName, LibraryId.ToString())+"."+version;
            // Skips the copy when the open library file is itself that backup.
            if (FilePath == fileVersionPath)
                return;
            // create if not exist
            if (!versionDirectory.Exists) Directory.CreateDirectory(versionDirectory.FullName);
            // Backups are ranked newest first by last write time. Every one past the tenth is
            // deleted through TryDelete, which ignores failures, before the new copy is written.
            var files = FindVersionBackups(versionDirectory);
            // only keep 10 versions
            foreach (var f in files.OrderByDescending(a => a.LastWriteTime).Skip(10))  TryDelete(f.FullName);
            File.Copy(FilePath, fileVersionPath, true);
        }

        IEnumerable<IPublicationInfo> IMasterDriveModulePresetLibraryProvider.Publications
        {
            get { return PublicationInfos; }
        }

        /// <summary>
        /// Merges the ids of altered provisional presets with the ids of presets whose provisional
        /// attachments are altered. Union removes ids that appear in both lists.
        /// </summary>
        List<int> IProvisionalPresetRepositoryProvider.FetchKeyList()
        {
            var resPresets = _connection.ProvisionalPresets.Find(i => i.IsAltered).Select(i => i.Id).ToList();
            var resAttacments = _connection.ProvisionalPresetsAttachmentsInfo.Find(i => i.IsAltered).Select(i => i.PresetId).ToList();
            return resPresets.Union(resAttacments).ToList();
        }

        /// <summary>
        /// Returns recovery providers for a preset's provisional copy, creating that copy from the
        /// permanent record on the first request.
        /// </summary>
        Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>
            IProvisionalPresetRepositoryProvider.FetchProviders(int presetId)
        {
            AssertPowerUser();
            var permanent = _connection.Presets.FindById(presetId);
            // The permanent preset must exist even when a provisional copy does. Otherwise a
            // not-found exception is thrown, carrying the file path and the key in Data.
            if (permanent == null)
            {
                var ex = new DriveModuleLibraryPresetNotFoundExeception();
                ex.Data.Add(Resources.DbFileName, _connection.Path);
                ex.Data.Add(Resources.KeyValueName, presetId);
                throw ex;
            }
            var converter = new DriveModuleLibraryPresetLiteDbConverter();
            var attConv = new ProvisionalAttachmentsRecoveryProviderFactory();
            // Locking the connection makes the check for an existing provisional copy and its
            // creation one step for any callers that lock the same object.
            lock (_connection)
            {
                var provisional = _connection.ProvisionalPresets.FindById(presetId);
                // An existing provisional copy is reused with its own IsAltered flag, so unsaved
                // edits are kept.
                if (provisional != null)
                {
                    return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>
                        (ProviderFrom(converter.ToExternalPreset(provisional.Preset, _connection), provisional.IsAltered),
                            attConv.Create(
                                _connection.ProvisionalPresetsAttachmentsInfo.FindById(presetId), _connection));
                }
                // Presets without attachment info get an empty record keyed by the preset id.
                var attachmentsInfo = _connection.PresetAttachmentsInfo.FindById(presetId) ??
                                      new DriveModuleLibraryPresetAttachmentsInfoLiteDb
                                      {
                                          PresetId = presetId
                                      };
                // The new provisional copy starts unaltered and holds the permanent record as its
                // preset.
                var prov = new ProvisionalPresetLiteDb
                {
                    Id = presetId,
                    IsAltered = false,
                    UpdatedOn = DateTime.Now,
                    Preset = permanent
                };

                _connection.ProvisionalPresets.Insert(prov);
                var attc = new ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb
                {
                    IsAltered = false,
                    Attachments = attachmentsInfo.Attachments,
                    PresetId = presetId
                };
                var attcCopied =
                    _connection.ProvisionalPresetsAttachmentsInfo.Upsert(attc
                        );
                // Each attachment's content is copied into the provisional notes collection under
                // the same id. Only text notes are handled; any other type throws, after the
                // provisional preset and its attachment info have already been written.
                foreach (var item in attachmentsInfo.Attachments)
                {
                    switch (item.PresetType)
                    {
                        case PresetAttachmentType.TextNote:
                            var attachment = _connection.PresetNoteAttachments.FindById(item.ResourceId);
                            _connection.ProvisionalPresetNoteAttachments.Upsert(new ProvisionalNoteAttachmentLiteDb
                            {
                                Content = attachment.Content,
                                Id = attachment.Id
                            });
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
                // A freshly created provisional copy is reported as unaltered.
                return new Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider>(
                    ProviderFrom(converter.ToExternalPreset(permanent, _connection), false),
                    attConv.Create(attc, _connection));
            }
        }

        /// <summary>
        /// The recovery provider shares this repository's connection and universal guard factory.
        /// </summary>
        private IProvisionalDriveModuleLibraryPresetRecoveryProvider ProviderFrom(DriveModuleLibraryPreset source, bool isAlteredInitialValue)
        {
            var retVal = new UserProvisionalDriveModuleLibraryPresetRecoveryProvider()
            {
                IsAltered = isAlteredInitialValue,
                _syncObject = new object(),
                _connection = _connection,
                Preset = source,
                UpdatedOn = DateTime.Now,
                UniversalGuardFactory = _universalGuardFactory
            };
            // A due time and period of -1 mean Timeout.Infinite, so the auto-save timer starts
            // stopped and fires only after it is changed. The first -1 is the state passed to
            // ProvisionalSave.
            retVal._autoSaveTimer = new Timer(retVal.ProvisionalSave, -1, -1, -1);
            return retVal;
        }

        /// <summary>
        /// Prefers the provisional copy of a preset over the permanent one. Throws
        /// InvalidOperationException when neither exists.
        /// </summary>
        IDriveModuleLibraryPreset IProvisionalPresetRepositoryProvider.FetchCurrent(int presetId)
        {
            AssertPowerUser();
            var prov = _connection.ProvisionalPresets.FindById(presetId);
            if(prov != null)
            {
                var converter = new DriveModuleLibraryPresetLiteDbConverter();
                return converter.ToExternalPreset(prov.Preset, _connection);
            }
            var perm = _connection.Presets.FindById(presetId);
            if (perm != null)
            {
                var converter = new DriveModuleLibraryPresetLiteDbConverter();
                return converter.ToExternalPreset(perm, _connection);
            }
            throw new InvalidOperationException("Preset missing");
        }

        

        /// <summary>
        /// Deletes a file and ignores any exception, so an old backup that cannot be removed does
        /// not stop a new version being stored.
        /// </summary>
        private void TryDelete(string filename)
        {
            try
            {
                File.Delete(filename);
            }catch { }
        }

        
        /// <summary>
        /// Publishes the library. It copies the database into a temporary file, converts it when a
        /// converter is given, and opens the copy as the manuscript's connection. It then stores a
        /// backup of the current library under the version number.
        /// </summary>
        public async Task<IPresetLibraryManuscript> CreateManuscript(string repositoryName,
            string companyName, string versionNumber, 
            string companyUrl, IConvertPresetRepoProvider convertPresetRepoProvider)
        {
            // NotReady is raised for the whole publication, and both the success path and the
            // failure path set IsReady back to true.
            IsReady = false;
           
          
            try
            {
                PresetLibraryManuscript manuscript;
                using (var tempFile = _tempFileProvider.Create())
                {
                    manuscript = new PresetLibraryManuscript
                    {
                        RepositoryId = Guid.NewGuid(),
                        FilePath = tempFile.FullName,
                        Source = this,
                        RepositoryName = repositoryName,
                        CompanyName = companyName,
                        VersionNo = versionNumber
                    };
                    manuscript.Connection = await CreateConnection(tempFile.FullName,
                        convertPresetRepoProvider, string.Format(Resources.PublishedLibRootFolderNameFormat, repositoryName, versionNumber));
                    // The backup is stored only after the copy and the conversion have succeeded.
                    StoreVersion(versionNumber);
                }
                IsReady = true;
                return manuscript;
            }
            catch (Exception ex)
            {
                IsReady = true;
                throw ex;
            }
        }

        /// <summary>
        /// The copy is taken from the live connection, and the conversion runs on the thread pool.
        /// The converted file is opened through a secure database provider export whose lifetime
        /// ends when this method returns; the opened connection itself is handed back.
        /// </summary>
        private async Task<LiteDB.ILiteDatabase> CreateConnection(string tmp,
            IConvertPresetRepoProvider convertPresetRepoProvider, string libraryDisplayName)
        {
            _connection.CopyTo(tmp);
            if (convertPresetRepoProvider != null)
            {
                await Task.Run(() => convertPresetRepoProvider.Convert(tmp, libraryDisplayName));
            }
            using (var ltc = _dbFactory.CreateExport())
            {
                var connection = ltc.Value
                    .Open(tmp);
                return connection;
            }
        }

        /// <summary>
        /// Checks, in order, for a known device, at least one output, an authenticated device with
        /// a brand id, and a brand the brand guard allows. reason names the first check that fails,
        /// or is empty when all pass. For example, a module with no outputs returns false with the
        /// output-channel message.
        /// </summary>
        public bool CanInsertOrUpdate(IDriveModule module, out string reason)
        {
            if (module == null || module.SourceDevice == null || module.SourceDevice.DeviceInfo == null)
            {
                reason = "Unknown device";
                return false;
            }
            var info = module.SourceDevice.DeviceInfo;
            reason = string.Empty;
            if (module.Outputs.Any() == false)
            {
                reason = "At least 1 output channel expected";
                return false;
            }
            if (info.IsAuthenticated == false || string.IsNullOrEmpty(info.OemBrandId))
            {
                reason = "Authenticated device expected";
                return false;
            }
            if (_brandGuard.IsBrandAllowed(module.SourceDevice.DeviceInfo.OemBrandId) == false)
            {
                reason = "Expecting preset from " + info.OemBrandName + " devices";
                return false;
            }
            return true;
        }

        #endregion

        #region IDriveModulePresetLibraryConnection members renderd thread-safe

        #region IDisposable Members

        /// <summary>
        /// Handlers are added and removed under _padlock, so subscriptions made at the same time
        /// from several threads do not overwrite each other's change to the delegate.
        /// </summary>
        public event EventHandler Ready
        {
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

        #region Ready Publisher

       
        private bool _isReady;
        private EventHandler _readyEvent;
        private EventHandler _notReadyEvent;

        /// <summary>
        /// Events fire only when the value actually changes: setting false twice raises NotReady
        /// once.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            private set
            {
                if (_isReady == value)
                    return;

                _isReady = value;
                if(_isReady)
                {
                    // Passes the current handlers, with this repository as sender, to
                    // MulticastEventer.
                    MulticastEventer.CallAllAndCatch(_readyEvent, this);
                }
                else
                {
                    MulticastEventer.CallAllAndCatch(_notReadyEvent, this);
                }
            }
        }
        readonly object _padlock;
        #endregion Ready Publisher
        
        #endregion

        /// <summary>
        /// IsReady is restored even if CopyTo throws.
        /// </summary>
        public void CopyTo(string destinationFilePath)
        {
            // Listeners receive NotReady before the file copy starts.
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
        /// Reverts the stored folder tree to the given id and returns the tree reloaded through the
        /// public FetchFolderTree. The result therefore goes through the OEM check and carries the
        /// Provider link.
        /// </summary>
        public RootFolder RevertFolderTreeTo(int id)
        {
            AssertPowerUser();
            var provider = new RevertCurrentFolderTreeToProvider();
            
            provider.Execute(_connection, id);
            return this.FetchFolderTree();
        }

        /// <summary>
        /// Runs only once; later calls do nothing. It unsubscribes from the static session event
        /// and releases the connection, the lazily created universal guard and the database
        /// lifetime export.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
                    _connection.DisposeOf();
                    _universalGuard.DisposeOf();
                    _dblifeTime.Dispose();
                }
                _disposed = true;
            }
        }
         void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Members
    }
}
