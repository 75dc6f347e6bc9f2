/*
 * Creates new preset library files and puts them in use. Each creator calls
 * NewPresetLibraryFileProvider.Create with its folder type and a callback that writes its identity
 * document, then adds the opened library to the discovered libraries so it is listed without
 * another discovery run. NewPresetLibraryFileProvider picks the folder of that type, writes the
 * root folder document and the identity document into a new database, closes it and reopens the
 * file as a library connection. Any failed step throws, and the library is then not registered.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Database;
using Daltetia.ModuleConfig.Providers.Properties;
using Daltetia.Security;
using LiteDB;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Creates an empty user library named <c>name</c> in the user library folder, opens it and
    /// registers it with the discovered libraries.
    /// </summary>
    [Export(typeof(ICreateUserDriveModulePresetLibraryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CreateUserDriveModulePresetLibraryProvider : ICreateUserDriveModulePresetLibraryProvider
    {
        private readonly NewPresetLibraryFileProvider _newLibrary;
        private readonly WindowsIdentityInfo _identity;
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;

        [ImportingConstructor]
        public CreateUserDriveModulePresetLibraryProvider(NewPresetLibraryFileProvider newLibrary, WindowsIdentityInfo identity, IDiscoveredPresetLibraries discoveredLibraries)
        {
            _newLibrary = newLibrary;
            _identity = identity;
            // The discovered-libraries instance must also implement the interface that allows
            // adding entries; if it does not, construction fails here with InvalidCastException.
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredLibraries;
        }

        public IUserDriveModulePresetLibraryProvider Create(string name)
        {
            // Upserting a document with Id 1 into the new file returns true when it inserts, which
            // is what the file provider requires. The cast fails if the opened connection is not a
            // user library.
            var library = (IUserDriveModulePresetLibraryProvider)_newLibrary.Create(Environment.SpecialFolder.ApplicationData, name,
                db => db.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo).Upsert(new UserLibraryInfoLiteDb
                {
                    Id = 1,
                    UserName = _identity.UserName,
                    MachineName = Environment.MachineName,
                    RepositoryId = Guid.NewGuid(),
                    CreatedOn = DateTime.Now
                }));
            // Registration comes only after the file has been written and opened, so any earlier
            // failure leaves the discovered list unchanged.
            _libraries.Add(library);
            return library;
        }
    }

    /// <summary>
    /// Creates an empty master (OEM) library for the signed-in OEM account in the machine-wide
    /// library folder, opens it and registers it with the discovered libraries.
    /// </summary>
    [Export(typeof(ICreateMasterDriveModulePresetLibraryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CreateMasterDriveModulePresetLibraryProvider : ICreateMasterDriveModulePresetLibraryProvider
    {
        private readonly NewPresetLibraryFileProvider _newLibrary;
        private readonly WindowsIdentityInfo _identity;
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;

        [ImportingConstructor]
        public CreateMasterDriveModulePresetLibraryProvider(NewPresetLibraryFileProvider newLibrary, WindowsIdentityInfo identity, IDiscoveredPresetLibraries discoveredLibraries)
        {
            _newLibrary = newLibrary;
            _identity = identity;
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredLibraries;
        }

        public IMasterDriveModulePresetLibraryProvider Create(string name)
        {
            // The check runs before any file is written, so a non-OEM user leaves nothing on disk.
            if (CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.Oem)
            {
                throw new UnauthorizedAccessException(Resources.UserNotAllowedToCreateMasterLibrary);
            }

            // Unlike the user identity, the master identity also records the library name and the
            // OEM account and hide level, read from the signed-in principal at creation time.
            var library = (IMasterDriveModulePresetLibraryProvider)_newLibrary.Create(Environment.SpecialFolder.CommonApplicationData, name,
                db => db.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo).Upsert(new MasterLibraryInfoLiteDb
                {
                    Id = 1,
                    RepositoryName = name,
                    UserName = _identity.UserName,
                    MachineName = Environment.MachineName,
                    RepositoryId = Guid.NewGuid(),
                    AccountId = CurrentUserSecuityPrincipal.AccountId,
                    HideLevel = CurrentUserSecuityPrincipal.HideLevel,
                    CreatedOn = DateTime.Now
                }));
            _libraries.Add(library);
            return library;
        }
    }

    /// <summary>
    /// Writes a new encrypted library file: the root folder document (id 1) named after the
    /// library and the identity document that <c>insertInfo</c> adds; then opens it through the
    /// connection factory. A library that cannot be opened gives InvalidOperationException.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class NewPresetLibraryFileProvider
    {
        private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connectionFactory;

        [ImportingConstructor]
        public NewPresetLibraryFileProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory,
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connectionFactory)
        {
            _foldersFactory = foldersFactory;
            _dbFactory = dbFactory;
            _connectionFactory = connectionFactory;
        }

        public IDriveModulePresetLibraryConnection Create(Environment.SpecialFolder folderType, string name, Func<ILiteDatabase, bool> insertInfo)
        {
            IDriveModuleLibraryFolderInfo folder;
            using (var folders = _foldersFactory.CreateExport())
            {
                // First throws InvalidOperationException if the folders provider offers no folder
                // of this type. DriveModuleLibraryFoldersProvider offers both types and creates
                // their directories while doing so.
                folder = folders.Value.Create().First(i => i.FolderType == folderType);
            }

            // The file name is derived from the chosen folder alone. The library name goes into
            // the root folder document, not into the file name.
            var filename = new InternalPresetLibraryFileNamer().Format(folder);
            using (var dbExport = _dbFactory.CreateExport())
            using (var db = dbExport.Value.Create(filename))
            {
                // The root folder document stores the library name as its root folder's name and
                // is stamped with the creation time.
                var root = new RootFolderLiteDb { Id = 1, UpdatedOn = DateTime.Now, Folders = Serialize.SerializeRootFolder(new RootFolder { Name = name }) };
                // LiteDB's Upsert returns false when it replaced an existing document rather than
                // inserting one. That means a document with Id 1 was already there, so the file
                // was not new.
                if (!db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection).Upsert(root))
                {
                    throw new DriveModuleLibraryException(Resources.FailedToInsertFolderDoc);
                }

                if (!insertInfo(db))
                {
                    throw new DriveModuleLibraryException(Resources.FailedToInsertLibraryInfoDoc);
                }
            }

            // By this point the using block above has closed the database, so the connection
            // factory opens the file afresh by its name.
            using (var connector = _connectionFactory.CreateExport())
            {
                if (!connector.Value.TryOpen(filename, out var library))
                {
                    // The file that was written stays on disk when it cannot be opened.
                    throw new InvalidOperationException(Resources.OpeningPresetLibContentExMsg);
                }

                return library;
            }
        }
    }
}
