/*
 * Changes library-level attributes of a stored preset library file: a new repository id, a new
 * creation time, and a new library name. The public Apply checks the file and the requested
 * changes, opens the database through a factory export, and passes it to the internal Apply. The
 * internal Apply decides between user and master library by which info collection exists. Renaming
 * picks a name that does not clash with the names of the libraries discovered so far, and stores
 * it in the serialized root folder.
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
    /// <summary>
    /// Creates database providers on demand; each export is disposed once its Apply call finishes.
    /// </summary>
    private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
    private readonly ObjectNamingStrategyProvider _objectNamer;
    /// <summary>
    /// Supplies the names of the currently discovered user and master libraries, so a rename can
    /// avoid them.
    /// </summary>
    private readonly IDiscoveredPresetLibraries _currentLibraries;


    [ImportingConstructor]
    public PresetLibraryAttributesProvider(IDiscoveredPresetLibraries currentLibraries, ExportFactory<ISecureLiteDatabaseProvider> dbFactory, ObjectNamingStrategyProvider objectNamer)
    {
      _dbFactory = dbFactory;
      _objectNamer = objectNamer;
      _currentLibraries = currentLibraries;
    }
    
    public void Apply(string filename, PresetLibraryAttributeAmendments amendments)
    {
      if (!File.Exists(filename))
      {
        throw new FileNotFoundException(Properties.Resources.AttributeChangesFileNotFoundExMsg, filename);
      }

      // At least one amendment flag must be set; None is rejected before the file is opened.
      if (amendments == PresetLibraryAttributeAmendments.None)
      {
        throw new ArgumentOutOfRangeException(Properties.Resources.NoAttributeChangesExMsg);
      }

      // The export and the opened database are both disposed when the call ends, even if the
      // internal Apply throws.
      using (var cvb = _dbFactory.CreateExport())
      {
        using (var db = cvb.Value.Open(filename))
        {
          Apply(db, filename, amendments);
        }
      }
    }

    /// <summary>
    /// Every preset library needs the folder-structure collection. If both info collections exist,
    /// the library is treated as a user library.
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

      if (db.CollectionExists(Properties.Resources.UserLibraryInfo))
      {
        ApplyUser(amendments, db, filename);
      }
      else if (db.CollectionExists(Properties.Resources.MasterLibraryInfo))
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
      var li = db.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo);
      var libraryInfo = li.FindById(new BsonValue(1));
      if (libraryInfo == null)
      {
        var ex = new DriveModuleLibraryException(Properties.Resources.LibraryInfoDocMissing);
        ex.Data.Add(Properties.Resources.DbFileName, filename);
        ex.Data.Add(Properties.Resources.CollectionName, Properties.Resources.UserLibraryInfo);
        throw ex;
      }

      // Flags combine, and each chosen flag triggers its own Update of the same info document with
      // id 1.
      if (amendments.HasFlag(PresetLibraryAttributeAmendments.AssignNewLibraryId))
      {
        libraryInfo.RepositoryId = Guid.NewGuid();
        li.Update(libraryInfo);
      }

      if (amendments.HasFlag(PresetLibraryAttributeAmendments.CreatedOn))
      {
        libraryInfo.CreatedOn = DateTime.Now;
        li.Update(libraryInfo);
      }


      // The existing names are passed as a delegate, so they are fetched only when a rename is
      // actually requested.
      if (amendments.HasFlag(PresetLibraryAttributeAmendments.Rename))
      {
        //Discover existing names
        RenameLibrary(db,
          () => _currentLibraries.UserLibraries.Select(i => i.FetchFolderTree().Name));
      }
    }

    private void ApplyMaster(PresetLibraryAttributeAmendments amendments, ILiteDatabase db, string filename)
    {
      var li = db.GetCollection<MasterLibraryInfoLiteDb>(Properties.Resources.MasterLibraryInfo);
      var libraryInfo = li.FindById(new BsonValue(1));
      if (libraryInfo == null)
      {
        var ex = new DriveModuleLibraryException(Properties.Resources.LibraryInfoDocMissing);
        ex.Data.Add(Properties.Resources.DbFileName, filename);
        ex.Data.Add(Properties.Resources.CollectionName, Properties.Resources.MasterLibraryInfo);
        throw ex;
      }

      if (amendments.HasFlag(PresetLibraryAttributeAmendments.AssignNewLibraryId))
      {
        libraryInfo.RepositoryId = Guid.NewGuid();
        li.Update(libraryInfo);
      }

      if (amendments.HasFlag(PresetLibraryAttributeAmendments.CreatedOn))
      {
        libraryInfo.CreatedOn = DateTime.Now;
        li.Update(libraryInfo);
      }
      if (amendments.HasFlag(PresetLibraryAttributeAmendments.Rename))
      {
        //Discover existing names
        RenameLibrary(db,
          () => _currentLibraries.MasterLibraries.Select(i => i.FetchFolderTree().Name));
      }
    }

    /// <summary>
    /// Reads the folder-structure document with id 1, sets the root's name field and update time
    /// directly, and writes the tree back.
    /// </summary>
    private void RenameLibrary(ILiteDatabase _db, Func<IEnumerable<string>> excludedNames)
    {
      var lc = _db.GetCollection<RootFolderLiteDb>(Properties.Resources.FolderStructureCollection);
      var rootFolderLiteDb = lc.FindById(1);
      var rootFolder = Serialize.DeserializeRootFolder(rootFolderLiteDb.Folders);

      //Rename
      rootFolder._name = _objectNamer.NextName(excludedNames(), rootFolder.Name);
      rootFolder._lastUpdatedOn = DateTime.Now;

      rootFolderLiteDb.Folders = Serialize.SerializeRootFolder(rootFolder);
      lc.Update(rootFolderLiteDb);
    }

  }

}
