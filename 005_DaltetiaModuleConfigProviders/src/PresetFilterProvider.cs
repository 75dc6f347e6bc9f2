/*
 * Trims an open preset library database down to a chosen set of presets. Both RemoveAllExcept
 * overloads take the LiteDB connection from the manuscript, read the root folder record and build
 * a new empty root with the old root's name. The root is filled either from a folder or from a
 * flat preset list. Preset, attachment and note attachment records whose ids are not kept are then
 * deleted, the undo and provisional collections are dropped, the new root is stored and the
 * library gets a new repository id. PresetIdsEnumeratorProvider offers the same recursive id walk
 * to other code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IDriveModulePresetLibraryItemFilter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class DriveModulePresetLibraryItemFilterProvider : IDriveModulePresetLibraryItemFilter
    {
        public bool RemoveAllExcept(IPresetLibraryManuscript manuscript, Folder folder)
        {
            var conn = GetConnection(manuscript);

            // The folder structure is stored as one record at id 1 holding the serialized root; if
            // that record is missing, FindById returns null and CreateNewRoot fails on it.
            var folders = conn.GetCollection<RootFolderLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.FolderStructureCollection);
            RootFolderLiteDb rootFolderLiteDb = folders.FindById(1);
            RootFolder clonedRoot = CreateNewRoot(conn, folders, rootFolderLiteDb);

            // DeepClone receives the empty new root and the current time; that new root is what
            // UpdateRelatedCollections later serializes over the stored structure.
            folder.DeepClone(clonedRoot, DateTime.Now);

            // Ids are gathered from the given folder and all its subfolders; every other preset
            // record is deleted next.
            int[] presetsInFolder = PresetIDs(folder).ToArray();
            RemoveUnusedPresetInfo(conn, presetsInFolder);
            bool outcome = UpdateRelatedCollections(conn, folders, rootFolderLiteDb, clonedRoot);

            return outcome;
        }

        public Boolean RemoveAllExcept(IPresetLibraryManuscript manuscript, List<DriveModulePresetInfo> presets)
        {
            var conn = GetConnection(manuscript);

            var folders = conn.GetCollection<RootFolderLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.FolderStructureCollection);
            RootFolderLiteDb rootFolderLiteDb = folders.FindById(1);
            RootFolder rootFolder = CreateNewRoot(conn, folders, rootFolderLiteDb);

            foreach (var preset in presets)
            {
                // Each preset is added directly under the root with its name, output count and id,
                // and 0 as the last argument, so no earlier folder hierarchy is kept.
                rootFolder.AddPreset(preset.Name, preset.OutputCount, preset.Id, 0);
            }

            RemoveUnusedPresetInfo(conn, presets.Select(a => a.Id).ToArray());

            return UpdateRelatedCollections(conn, folders, rootFolderLiteDb, rootFolder);
        }

        private static void RemoveUnusedPresetInfo(LiteDB.ILiteDatabase conn, int[] presetsInFolder)
        {
            // The kept ids become a BSON array bound to @0, so the expression matches every
            // document whose _id is not in it. Example: keeping [3, 7] deletes records with _id 1,
            // 2 and 5; an empty list deletes every record.
            LiteDB.BsonArray values = new LiteDB.BsonArray(presetsInFolder.Select(a => new LiteDB.BsonValue(a)));
            var deleteOtherPresetsExpression = LiteDB.BsonExpression.Create("(_id IN @0) = false", values);

            LiteDB.ILiteCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb> attachs = conn.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetAttachmentsInfoCollection);
            // The same _id filter is run on the attachments, note attachments and presets
            // collections in turn.
            attachs.DeleteMany(deleteOtherPresetsExpression);

            LiteDB.ILiteCollection<NoteAttachmentLiteDb> noteAtts = conn.GetCollection<NoteAttachmentLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetNoteAttachmentCollection);
            noteAtts.DeleteMany(deleteOtherPresetsExpression);

            LiteDB.ILiteCollection<DriveModuleLibraryPresetLiteDb> presets = conn.GetCollection<DriveModuleLibraryPresetLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetCollection);
            presets.DeleteMany(deleteOtherPresetsExpression);
        }

        /// <summary>
        /// The drops and deletes happen before either update, and a false return leaves them in
        /// place; nothing here restores dropped collections or deleted records.
        /// </summary>
        private static Boolean UpdateRelatedCollections(LiteDB.ILiteDatabase conn, LiteDB.ILiteCollection<RootFolderLiteDb> rootFolderCollection, RootFolderLiteDb rootFolderLiteDb, RootFolder newRootFolder)
        {
            // delete undo log
            conn.DropCollection(Daltetia.ModuleConfig.Providers.Properties.Resources.UndoFolderStructureLogCollection);

            conn.DropCollection(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetAttachmentCollection);
            conn.DropCollection(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetNoteAttachmentCollection);
            conn.DropCollection(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetsCollection);

            //update the master folder record to reflect the updated folder structure
            byte[] bytes = Serialize.SerializeRootFolder(newRootFolder);
            rootFolderLiteDb.Folders = bytes;

            // Update returns false when no record with that id is stored; the library info record
            // is then left untouched.
            if (!rootFolderCollection.Update(rootFolderLiteDb)) return false;

            //change the repository id to reflect the changed folder hierarchy
            LiteDB.ILiteCollection<UserLibraryInfoLiteDb> infoCollection = conn.GetCollection<UserLibraryInfoLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.UserLibraryInfo);
            UserLibraryInfoLiteDb userLibraryInfo = infoCollection.FindById(1);
            // The info record at id 1 gets a fresh GUID and the current local time; FindById
            // returning null there would throw before the update.
            userLibraryInfo.RepositoryId = Guid.NewGuid();
            userLibraryInfo.CreatedOn = DateTime.Now;
            if (!infoCollection.Update(userLibraryInfo)) return false;

            return true;
        }

        private static LiteDB.ILiteDatabase GetConnection(IPresetLibraryManuscript manuscript)
        {
            // Only the concrete PresetLibraryManuscript carries the connection; any other
            // implementation makes this cast throw InvalidCastException.
            PresetLibraryManuscript castManuscript = (PresetLibraryManuscript)manuscript;

            return castManuscript.Connection;
        }

        private static RootFolder CreateNewRoot(LiteDB.ILiteDatabase conn, LiteDB.ILiteCollection<RootFolderLiteDb> rootFolderCollection, RootFolderLiteDb rootFolderLiteDb)
        {
            // Only the old root's name is carried over; its subfolders and presets are not copied
            // into the new root.
            RootFolder oldRoot = Serialize.DeserializeRootFolder(rootFolderLiteDb.Folders);
            return new RootFolder() { Name = oldRoot.Name };
        }

        private System.Collections.Generic.IEnumerable<int> PresetIDs(Folder folder)
        {
            // The walk is lazy and depth-first, and ids come in the order the items appear, with a
            // subfolder's ids yielded at its position. Example: [preset 1, folder {preset 2},
            // preset 3] yields 1, 2, 3.
            foreach (NodeBase item in folder.SubItems)
            {
                DriveModulePresetInfo preset = item as DriveModulePresetInfo;
                if (preset != null)
                    yield return preset.Id;
                else
                {
                    Folder subFolder = item as Folder;
                    if (subFolder != null)
                    {
                        foreach (int id in PresetIDs(subFolder))
                            yield return id;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Public counterpart of the private PresetIDs walk with the same order. GetEnumerator returns
    /// an IEnumerable, so each foreach over its result walks the tree again.
    /// </summary>
    public sealed class PresetIdsEnumeratorProvider
    {
        public System.Collections.Generic.IEnumerable<int> GetEnumerator(Folder folder)
        {
            foreach (NodeBase item in folder.SubItems)
            {
                DriveModulePresetInfo preset = item as DriveModulePresetInfo;
                if (preset != null)
                    yield return preset.Id;
                else
                {
                    Folder subFolder = item as Folder;
                    if (subFolder != null)
                    {
                        foreach (int id in GetEnumerator(subFolder))
                            yield return id;
                    }
                }
            }
        }
    }
}
