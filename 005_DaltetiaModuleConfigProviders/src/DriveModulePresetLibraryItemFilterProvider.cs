/*
 * Cuts a preset library, opened through a manuscript, down to a chosen set of presets. Each
 * overload builds an empty root folder with the old root's name and fills it either from a folder
 * tree or from a flat list. It then deletes every preset, preset attachment and note document
 * whose id is not kept. Finally it drops the undo and provisional collections, writes the new
 * folder tree over the stored one, and gives the library a new repository id and creation time.
 * The result is false when either of those two updates reports failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiteDB;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.ModuleConfig.Providers
{
  [Export(typeof(IDriveModulePresetLibraryItemFilter))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public sealed class DriveModulePresetLibraryItemFilterProvider : IDriveModulePresetLibraryItemFilter
  {

    /// <summary>
    /// The new root gets its content from folder.DeepClone; the preset ids to keep are gathered
    /// from the passed folder, searching all its subfolders.
    /// </summary>
    public bool RemoveAllExcept(IPresetLibraryManuscript manuscript, Folder folder)
    {
      var conn = GetConnection(manuscript);
      var collection = conn.GetCollection<RootFolderLiteDb>(Properties.Resources.FolderStructureCollection);
      var rootFolderLiteDb = collection.FindById(new BsonValue(1));
      var root = CreateNewRoot(conn, collection, rootFolderLiteDb);
      folder.DeepClone(root, DateTime.Now);
      
      var presetsInFolder = PresetIDs(folder).ToArray();
      RemoveUnusedPresetInfo(conn, presetsInFolder);
      return UpdateRelatedCollections(conn, collection, rootFolderLiteDb, root);
    }


    /// <summary>
    /// Each preset is added at the top level of the new root, so any earlier folder grouping is not
    /// carried over.
    /// </summary>
    public bool RemoveAllExcept(IPresetLibraryManuscript manuscript, List<DriveModulePresetInfo> presets)
    {
      var conn = GetConnection(manuscript);
      var collection = conn.GetCollection<RootFolderLiteDb>(Properties.Resources.FolderStructureCollection);
      var rootFolderLiteDb = collection.FindById(new BsonValue(1));
      var root = CreateNewRoot(conn, collection, rootFolderLiteDb);
      foreach (var item in presets)
      {
        root.AddPreset(item.Name, item.OutputCount, item.Id);
      }
      RemoveUnusedPresetInfo(conn, presets.Select(a => a.Id).ToArray());
      var result = UpdateRelatedCollections(conn, collection, rootFolderLiteDb, root);
      return result;
    }

    private static void RemoveUnusedPresetInfo(ILiteDatabase conn, int[] presetsInFolder)
    {
      var presetsInFolderEx = new BsonArray(presetsInFolder.Select(a => new BsonValue(a)));
            // Matches every document whose _id is not in the kept list, so an empty list deletes
            // all documents in each collection.
            var deleteQuery = BsonExpression.Create("(_id IN @0) = false", presetsInFolderEx);

      var pac = conn.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(Properties.Resources.PresetAttachmentsInfoCollection);
      // Attachment info and note documents are deleted before the preset documents, all by the
      // same preset id.
      pac.DeleteMany(deleteQuery);

      var pnac = conn.GetCollection<NoteAttachmentLiteDb>(Properties.Resources.PresetNoteAttachmentCollection);
      pnac.DeleteMany(deleteQuery);

      var lpc = conn.GetCollection<DriveModuleLibraryPresetLiteDb>(Properties.Resources.PresetCollection);
      lpc.DeleteMany(deleteQuery);
    }

    private static bool UpdateRelatedCollections(ILiteDatabase conn, ILiteCollection<RootFolderLiteDb> rootFolderCollection, RootFolderLiteDb rootFolderLiteDb, RootFolder newRootFolder)
    {


      //Drop existing provisional assets
      conn.DropCollection(Properties.Resources.UndoFolderStructureLogCollection);
      // These drops run before the updates below, so they remain in effect even when the method
      // later returns false.
      conn.DropCollection(Properties.Resources.ProvisionalPresetAttachmentCollection);
      conn.DropCollection(Properties.Resources.ProvisionalPresetNoteAttachmentCollection);
      conn.DropCollection(Properties.Resources.ProvisionalPresetsCollection);
      
      //Update the structural changes
      var rootFolderData = Serialize.SerializeRootFolder(newRootFolder);
      rootFolderLiteDb.Folders = rootFolderData;
      // The existing folder-structure document is reused, so its id stays the same and only its
      // Folders data is replaced.
      if (!rootFolderCollection.Update(rootFolderLiteDb)) return false;




      //Update the repository
      var li = conn.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo);
      var libraryInfo = li.FindById(new BsonValue(1));
      // A fresh RepositoryId and CreatedOn mark the trimmed library as a different repository from
      // the one it was cut from.
      libraryInfo.RepositoryId = Guid.NewGuid();
      libraryInfo.CreatedOn = DateTime.Now;
      if (!li.Update(libraryInfo)) return false;
      return true;
    }


    private static ILiteDatabase GetConnection(IPresetLibraryManuscript manuscript)
    {
      // The cast throws InvalidCastException for any other IPresetLibraryManuscript
      // implementation.
      var m = (PresetLibraryManuscript)manuscript;
      var conn = m.Connection;
      return conn;
    }

    private static RootFolder CreateNewRoot(ILiteDatabase conn, ILiteCollection<RootFolderLiteDb> rootFolderCollection, RootFolderLiteDb rootFolderLiteDb)
    {
      var oldFolder = Serialize.DeserializeRootFolder(rootFolderLiteDb.Folders);
      // Only the old root's name is carried over; the stored tree is deserialized just to read it.
      var folder = new RootFolder
                     {
                       Name = oldFolder.Name
                     };
      return folder;
    }

    /// <summary>
    /// Walks the tree depth-first and yields lazily; items that are neither presets nor folders are
    /// ignored.
    /// </summary>
    private IEnumerable<int> PresetIDs(Folder folder)
    {
      foreach (var item in folder.SubItems)
      {
        var preset = item as DriveModulePresetInfo;
        if (preset != null)
          yield return preset.Id;
        else
        {
          var subFolder = item as Folder;
          if (subFolder != null)
          {
            foreach (var id in PresetIDs(subFolder))
              yield return id;
          }
        }
      }
    }

  }
}
