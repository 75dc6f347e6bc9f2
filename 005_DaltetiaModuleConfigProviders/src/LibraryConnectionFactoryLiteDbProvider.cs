/*
 * Opens a LiteDB preset library file and turns it into either a user or a master library repo,
 * depending on which identity collection the file holds. TryOpen opens the database through the
 * secure provider, makes sure a root folder document exists, and then requires exactly one of the
 * two info collections. The matching Open method reads the info document with id 1, wraps the
 * database in a LiteDbConnection and builds the repo, which then keeps that database. Any
 * exception is logged through the event aggregator and reported as false rather than thrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.ModuleConfig.Providers.Properties;
using Daltetia.Security;
using FileInfo = System.IO.FileInfo;
using Resources = Daltetia.ModuleConfig.Providers.Properties.Resources;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>
	/// Exported as non-shared, so each import gets its own instance.
	/// </summary>
	[Export(typeof(IDriveModulePresetLibraryConnectionFactoryProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class LibraryConnectionFactoryLiteDbProvider : IDriveModulePresetLibraryConnectionFactoryProvider
	{
		/// <summary>
		/// Each ExportFactory field yields a new part every time CreateExport is called; several
		/// are handed unchanged to the repos built below.
		/// </summary>
		private readonly ExportFactory<Daltetia.Diagnostics.IAppendFileInfoToExceptionDataProvider> _fileInfoAppenderAutoFac;
		private readonly Daltetia.Session.ITemporaryFilesProvider _tempFilesProvider;
		private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
		private readonly IOemBrandingInfoProvider _brandingProvider;
		private readonly ExportFactory<RepoUniversalGuard> _universalGuardFactory;
		private readonly ExportFactory<LiteDbConnection> _liteDbConnectionFactory;
		private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _libConnectorFac;
		private readonly IDiscoveredPresetLibraries _discoveredLibraries;
		private readonly Prism.Events.IEventAggregator _eva;
		private readonly ExportFactory<IFolderCountsProvider> _folderCountsProviderFactory;

		[ImportingConstructor]
		public LibraryConnectionFactoryLiteDbProvider(
			ExportFactory<RepoUniversalGuard> universalGuardFactory,
			IOemBrandingInfoProvider brandingProvider,
			ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
			ExportFactory<LiteDbConnection> connFactory,
			ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> libConnectorFac,
			Prism.Events.IEventAggregator eva,
			IDiscoveredPresetLibraries discoveredLibraries,
			Daltetia.Session.ITemporaryFilesProvider tempFilesProvider,
			ExportFactory<Daltetia.Diagnostics.IAppendFileInfoToExceptionDataProvider> fileInfoAppenderAutoFac,
			ExportFactory<IFolderCountsProvider> folderCountsProviderFactory)
		{
			this._fileInfoAppenderAutoFac = fileInfoAppenderAutoFac;
			this._tempFilesProvider = tempFilesProvider;
			_dbFactory = dbFactory;
			_brandingProvider = brandingProvider;
			_universalGuardFactory = universalGuardFactory;
			_liteDbConnectionFactory = connFactory;
			_libConnectorFac = libConnectorFac;
			_discoveredLibraries = discoveredLibraries;
			_eva = eva;
			_folderCountsProviderFactory = folderCountsProviderFactory;
		}

		/// <summary>
		/// Returns true with a repo when the file holds exactly one identity collection, and false
		/// with null when it holds neither or when any step throws. For example, a file with both
		/// collections throws InvalidOperationException, which the catch logs before returning
		/// false.
		/// </summary>
		public bool TryOpen(string filename, out IDriveModulePresetLibraryConnection connection)
		{
			// Declared outside the try so the catch can dispose a database that was opened before
			// a later step threw.
			LiteDB.ILiteDatabase db = null;

			try
			{
				// Disposing this export context does not close db: on success the database is
				// handed on to the returned repo, and otherwise it is disposed below.
				using (ExportLifetimeContext<ISecureLiteDatabaseProvider> ctx = _dbFactory.CreateExport())
				{
					db = ctx.Value.Open(filename);
					// Runs before the identity checks, so a file that proves not to be a library
					// still gets a root folder written if it lacked one.
					AssertRootFolderPresent(db, filename);

					bool user = db.CollectionExists(Resources.UserLibraryInfo);
					bool master = db.CollectionExists(Resources.MasterLibraryInfo);

					// Having both identities is thrown into the catch below, so the caller sees
					// false, not an exception.
					if (user && master)
						throw new InvalidOperationException(

#pragma warning disable XRS0001
							Daltetia.ModuleConfig.Providers.Properties.Resources.TwoIdentitiesNotPermitted);
#pragma warning restore XRS0001

					if (user)
					{
						connection = OpenUserRepo(db, filename);
						return true;
					}

					if (master)
					{
						connection = OpenMasterRepo(db, filename);
						return true;
					}
				}

				// Neither identity collection exists, so the file is not a preset library; the
				// database is released here because no repo takes ownership of it.
				db.Dispose();
				connection = null;
				return false;
			}
			catch (Exception ex)
			{
				// db is still null when Open itself threw, so only a database that was actually
				// opened is disposed here.
				if (db != null)
					db.Dispose();

				// Only the file name, not the full path, goes into the logged details.
				FileInfo fi = new FileInfo(filename);

				_eva.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
				{
					Title = Resources.OpeningPresetLibraryTitleExMsg,
					Exception = ex,
					Details = string.Format(Resources.CannotOpenFileLogMsg, fi.Name),
					ExceptionMessage = ex.Message
				});

				connection = null;
				return false;
			}
		}

		/// <summary>
		/// The library info is the document with id 1. If it is absent, a
		/// DriveModuleLibraryException is thrown with the file info and the collection name
		/// attached, and TryOpen catches and logs it.
		/// </summary>
		private IDriveModulePresetLibraryConnection OpenUserRepo(LiteDB.ILiteDatabase db, string filename)
		{
			UserLibraryInfoLiteDb libInfo = db.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo).FindById(1);
			if (libInfo == null)
			{
				using (ExportLifetimeContext<Daltetia.Diagnostics.IAppendFileInfoToExceptionDataProvider> exportLifetimeContext = _fileInfoAppenderAutoFac.CreateExport())
                {
					var ex = new DriveModuleLibraryException(Resources.LibraryInfoDocMissing);
					var fi = new FileInfo(filename);
					exportLifetimeContext.Value.Append(fi, ex, "file");
					ex.Data.Add(Resources.CollectionName, Resources.UserLibraryInfo);
					throw ex;
				}
			}

			// This export context is not disposed here; it is passed to the repo, so the
			// connection and its database live as long as the repo does.
			var ctx = _liteDbConnectionFactory.CreateExport();
			// User libraries carry no account id, so an empty string is passed; the description
			// joins machine, user and path, e.g. "M, U, C:\lib.db".
			ctx.Value.Initialize(db, filename,
				new RepoInfo(libInfo.RepositoryId, string.Empty, libInfo.MachineName + ", " + libInfo.UserName + ", " + filename));

			var userRepo = new UserDriveModulePresetLibraryRepo(_universalGuardFactory, ctx, _dbFactory, _discoveredLibraries);
			userRepo.LibraryId = libInfo.RepositoryId;
			userRepo.Info = string.Format("Created on: {0} by {1}\\{2}\r\n{3}", libInfo.CreatedOn, libInfo.MachineName, libInfo.UserName, filename);
			// Folder nesting is capped at 9 levels, the same limit OpenMasterRepo sets.
			userRepo.Constraints = new RepositoryConstraints() { MaxFolderLevel = 9 };
			// ReadOnly is taken from the stored info; OpenMasterRepo sets no such flag.
			userRepo.ReadOnly = libInfo.ReadOnly;

			return userRepo;
		}

		/// <summary>
		/// Same info lookup as the user case, but the stored account id must also match one of the
		/// OEMs the branding provider returns.
		/// </summary>
		private IDriveModulePresetLibraryConnection OpenMasterRepo(LiteDB.ILiteDatabase db, string filename)
		{
			var info = db.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo).FindById(1);
			if (info == null)
			{
				using (ExportLifetimeContext<Daltetia.Diagnostics.IAppendFileInfoToExceptionDataProvider> exportLifetimeContext = _fileInfoAppenderAutoFac.CreateExport())
                {
					var ex = new DriveModuleLibraryException(Resources.LibraryInfoDocMissing);
					var fi = new FileInfo(filename);
					exportLifetimeContext.Value.Append(fi, ex, "file");
					ex.Data.Add(Resources.CollectionName, Resources.MasterLibraryInfo);
					throw ex;
				}
			}

			var ctx = _liteDbConnectionFactory.CreateExport();
			ctx.Value.Initialize(db, filename,
				new RepoInfo(info.RepositoryId, info.AccountId, (info.MachineName + ", " + info.UserName + ", " + filename)));

			IEnumerable<IOemInfo> allOems = _brandingProvider.Fetch();
			IOemInfo oem;

			try
			{
				// First throws when no OEM has the id, including when the list is empty. The catch
				// rethrows a plain Exception carrying the id and the OEM count, e.g. id 7 among 3
				// OEMs gives "[Current ID: 7. OEM count: 3]".
				oem = allOems.First(i => i.Id == info.AccountId);
			}
			catch
			{
				throw new Exception(string.Format("Unable to find an oem ID that matches the current id. [Current ID: {0}. OEM count: {1}]", info.AccountId, allOems.Count()));
			}

			// The guard receives the matched OEM and the full list, and is set on the repo as
			// _brandGuard.
			var guard = new OemLibraryGuardProvider(oem, allOems);
			var repo = new MasterDriveModulePresetLibraryRepo(_universalGuardFactory, ctx, _dbFactory, _libConnectorFac, _discoveredLibraries, _tempFilesProvider, _folderCountsProviderFactory)
				{ _brandGuard = guard, LibraryId = info.RepositoryId, OemId = info.AccountId };
			repo.Info = string.Format("Created on: {0} by {1}\\{2}\r\n{3}", info.CreatedOn, info.MachineName, info.UserName, filename);
			repo.Constraints = new RepositoryConstraints() { MaxFolderLevel = 9 };

			return repo;
		}

		/// <summary>
		/// The folder tree is stored as a serialized RootFolder blob in the document with id 1. If
		/// it is missing, a new empty root named "Root" is upserted. If Upsert reports false or
		/// creation throws, the code falls through to a DriveModuleLibraryException naming the
		/// folder collection.
		/// </summary>
		internal void AssertRootFolderPresent(LiteDB.ILiteDatabase db, string filename)
		{
			var col = db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			var currentRoot = col.FindById(1);

			if (currentRoot == null)
			{
				// attempt to create one.
				try
				{
					var folder = new RootFolder() { Name = "Root" };
					byte[] serializedFolder = Serialize.SerializeRootFolder(folder);
					var libRootFolder = new RootFolderLiteDb { Id = 1, Folders = serializedFolder };
					bool upsertResult = col.Upsert(1, libRootFolder);

					if (upsertResult)
						return;
				}
				catch { }

				// fallback to exception.
				using (ExportLifetimeContext<Daltetia.Diagnostics.IAppendFileInfoToExceptionDataProvider> exportLifetimeContext = _fileInfoAppenderAutoFac.CreateExport())
                {
					var fi = new System.IO.FileInfo(filename);
					var ex = new DriveModuleLibraryException(Daltetia.ModuleConfig.Providers.Properties.Resources.FolderStructureDocMissing);
					exportLifetimeContext.Value.Append(fi, ex, "file");
					ex.Data.Add(Daltetia.ModuleConfig.Providers.Properties.Resources.CollectionName, Daltetia.ModuleConfig.Providers.Properties.Resources.FolderStructureCollection);
					throw ex;
				}
			}

			// An existing root document is left as it is; its contents are not checked.
			return;
		}
	}
}
