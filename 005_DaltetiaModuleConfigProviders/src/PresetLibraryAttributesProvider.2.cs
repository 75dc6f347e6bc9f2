/*
 * Amends the attributes of a preset library stored in a LiteDB file. The file is opened through a
 * database provider export, and the library kind is chosen by which info collection exists. The
 * requested flags are then applied: a new repository id, the creation time reset to now, or a new
 * root folder name that does not clash with libraries of the same kind that are already
 * discovered. Missing files, collections or documents are reported as exceptions, with the file
 * name and collection name in the exception data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LiteDB;
using Daltetia.Database;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IPresetLibraryAttributesProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PresetLibraryAttributesProvider : IPresetLibraryAttributesProvider
    {
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        private readonly ObjectNamingStrategyProvider _objectNamer;
        /// <summary>
        /// Supplies the names of the discovered user and master libraries; these names are excluded
        /// when a library is renamed.
        /// </summary>
        private readonly IDiscoveredPresetLibraries _currentLibraries;


        [ImportingConstructor]
        public PresetLibraryAttributesProvider(
            IDiscoveredPresetLibraries currentLibraries, 
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ObjectNamingStrategyProvider objectNamer)
        {
            _dbFactory = dbFactory;
            _objectNamer = objectNamer;
            _currentLibraries = currentLibraries;
        }

        /// <summary>
        /// Rejects a missing file or an empty set of amendments before any database is opened; both
        /// the export and the database are disposed when the work ends.
        /// </summary>
        public void Apply(string filename, PresetLibraryAttributeAmendments amendments)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(Properties.Resources.AttributeChangesFileNotFoundExMsg, filename);
            }

			if (amendments == PresetLibraryAttributeAmendments.None)
			{
				throw new ArgumentOutOfRangeException(Properties.Resources.NoAttributeChangesExMsg);
			}

            using (var export = _dbFactory.CreateExport())
            {
                using (var db = export.Value.Open(filename))
                {
                    Apply(db, filename, amendments);
                }   
            }
        }

		/// <summary>
		/// Works on a database that is already open; here filename serves only as context in
		/// exception data.
		/// </summary>
		internal void Apply(ILiteDatabase db, string filename, PresetLibraryAttributeAmendments amendments)
		{
			if (!db.CollectionExists(Properties.Resources.FolderStructureCollection))
			{
				var ex = new DriveModuleLibraryException(Properties.Resources.FolderStructureDocMissing);
				ex.Data.Add(Properties.Resources.DbFileName, filename);
				ex.Data.Add(Properties.Resources.CollectionName, Properties.Resources.FolderStructureCollection);
				throw ex;
			}

			// The user info collection is checked first, so a file that holds both info
			// collections is treated as a user library.
			if (db.CollectionExists(Properties.Resources.UserLibraryInfo))
			{
				ApplyUser(amendments, db, filename);
			}
			else if(db.CollectionExists(Properties.Resources.MasterLibraryInfo))
			{
				ApplyMaster(amendments, db, filename);
			}
			else
			{
				throw new ArgumentException("Expecting a Preset library", filename);
			}
		}

		private void ApplyUser(PresetLibraryAttributeAmendments amendments, ILiteDatabase db, string filename)
		{
			var libCollection = db.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo);
			// The library info is expected to be the document with id 1; if it is absent, nothing
			// is changed.
			var libInfo = libCollection.FindById(1);
			if (libInfo == null)
			{
				var ex = new DriveModuleLibraryException(Properties.Resources.LibraryInfoDocMissing);
				ex.Data.Add(Properties.Resources.DbFileName, filename);
				ex.Data.Add(Properties.Resources.CollectionName, Properties.Resources.UserLibraryInfo);
				throw ex;
			}

			// Each flag is tested on its own, so any combination applies in this order, and each
			// flag that applies saves the document again.
			if (amendments.HasFlag(PresetLibraryAttributeAmendments.NewRepositoryId))
			{
				libInfo.RepositoryId = Guid.NewGuid();
				libCollection.Update(libInfo);
			}

			if (amendments.HasFlag(PresetLibraryAttributeAmendments.ArtificalCreatedOn))
			{
				libInfo.CreatedOn = DateTime.Now;
				libCollection.Update(libInfo);
			}

			if (amendments.HasFlag(PresetLibraryAttributeAmendments.RenameLibrary))
			{
				// The lambda delays listing the discovered libraries until the rename needs the
				// names; each library's folder tree is fetched to read its name.
				RenameLibrary(db, () => _currentLibraries.UserLibraries.Select(i => i.FetchFolderTree().Name));
			}
		}

		private void ApplyMaster(PresetLibraryAttributeAmendments amendments, ILiteDatabase db, string filename)
		{
			var libCollection = db.GetCollection<MasterLibraryInfoLiteDb>(Properties.Resources.MasterLibraryInfo);
			var libInfo = libCollection.FindById(1);
			if (libInfo == null)
			{
				var ex = new DriveModuleLibraryException(Properties.Resources.LibraryInfoDocMissing);
				ex.Data.Add(Properties.Resources.DbFileName, filename);
				ex.Data.Add(Properties.Resources.CollectionName, Properties.Resources.MasterLibraryInfo);
				throw ex;
			}

			if (amendments.HasFlag(PresetLibraryAttributeAmendments.NewRepositoryId))
			{
				libInfo.RepositoryId = Guid.NewGuid();
				libCollection.Update(libInfo);
			}

			if (amendments.HasFlag(PresetLibraryAttributeAmendments.ArtificalCreatedOn))
			{
				libInfo.CreatedOn = DateTime.Now;
				libCollection.Update(libInfo);
			}

			if (amendments.HasFlag(PresetLibraryAttributeAmendments.RenameLibrary))
			{
				RenameLibrary(db, () => _currentLibraries.MasterLibraries.Select(i => i.FetchFolderTree().Name));
			}
		}

		/// <summary>
		/// Reads the folder structure document with id 1 and deserializes its root folder. The root
		/// is given the next name from the naming strategy, based on the excluded names and its
		/// current name, and is stamped as updated now. The structure is then serialized back and
		/// saved.
		/// </summary>
		private void RenameLibrary(ILiteDatabase _db, Func<IEnumerable<string>> excludedNames)
		{
			ILiteCollection<RootFolderLiteDb> folderCollection =
			   _db.GetCollection<RootFolderLiteDb>(Properties.Resources.FolderStructureCollection);

			var dbStructure = folderCollection.FindById(1);
			RootFolder root = Serialize.DeserializeRootFolder(dbStructure.Folders);

			root._name = _objectNamer.NextName(excludedNames(), root.Name);
			root._lastUpdatedOn = DateTime.Now;

			dbStructure.Folders = Serialize.SerializeRootFolder(root);
			folderCollection.Update(dbStructure);

		}
    }
}
