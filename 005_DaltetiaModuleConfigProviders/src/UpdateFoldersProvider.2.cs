/*
 * Replaces the stored folder tree, which is LiteDB record 1 with the tree serialized by
 * BinaryFormatter into its Folders field. Both Update overloads first check that no preset id
 * appears in more than one place, then serialize the tree, stamp UpdatedOn and overwrite record 1.
 * The LiteDbConnection overload first saves the previous bytes and timestamp as a new undo
 * collection entry, which RevertCurrentFolderTreeToProvider reads back. The ILiteDatabase overload
 * keeps no undo history and throws without extra data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class UpdateFoldersProvider
    {
        /// <summary>
        ///     Update the file structure object.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="folders"></param>
        public void Update(LiteDbConnection connection, RootFolder folders)
        {
            // Validation runs before any write, so a tree that fails it leaves both the folder
            // record and the undo log unchanged.
            Validate(folders);

            ILiteCollection<RootFolderLiteDb> collection = connection.Db.GetCollection<RootFolderLiteDb>(
                Resources.FolderStructureCollection);

            RootFolderLiteDb match = collection.FindById(1);

            ILiteCollection<RootFolderLiteDb> undoCollection = connection.Db.GetCollection<RootFolderLiteDb>(
                Resources.UndoFolderStructureLogCollection);

            // The undo entry is a fresh record holding the old bytes and timestamp. Assigning a
            // new array to match.Folders below leaves the entry pointing at the old bytes.
            RootFolderLiteDb undoMatch = new RootFolderLiteDb
            {
                Folders = match.Folders,
                UpdatedOn = match.UpdatedOn
            };

            // The current tree is overwritten only after this write succeeds, so a failure here
            // leaves the stored tree as it was.
            if (!undoCollection.Upsert(undoMatch))
            {
                DriveModuleLibraryException exception =
                    new DriveModuleLibraryException(
                        Resources.FailedToUpdateUndoFolderStructureRec);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }

            match.UpdatedOn = System.DateTime.Now;
            byte[] data = ToArray(folders);
            match.Folders = data;

            if (!collection.Update(1, match))
            {
                DriveModuleLibraryException exception =
                    new DriveModuleLibraryException(
                        Resources.UpdateFolderStructDocFailed);
                exception.Data.Add(Resources.KeyValueName, 1);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }
        }

        /// <summary>
        ///     Update the file structure object.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="folders"></param>
        public void Update(ILiteDatabase connection, RootFolder folders)
        {
            // Same steps as the overload above, without the undo entry.
            Validate(folders);
            ILiteCollection<RootFolderLiteDb> collection = connection.GetCollection<RootFolderLiteDb>(
                Resources.FolderStructureCollection);

            RootFolderLiteDb match = collection.FindById(1);

            byte[] data = ToArray(folders);
            match.UpdatedOn = System.DateTime.Now;
            match.Folders = data;

            if (!collection.Update(1, match))
            {
                throw new DriveModuleLibraryException(Resources.UpdateFolderStructDocFailed);
            }
        }

        /// <summary>
        ///     Validate the folder structure.
        /// </summary>
        /// <param name="folders"></param>
        private void Validate(RootFolder folders)
        {
            PreOrderTreeTraversalProvider traverser = new PreOrderTreeTraversalProvider();
            List<DriveModulePresetInfo> nodes = new List<DriveModulePresetInfo>();
            // Collects every preset in the tree, wherever it sits, into one list for the duplicate
            // check.
            traverser.ParsePresets(folders, nodes.Add);

            //There should only ever be a single folder per preset
            //otherwise there is the possiblity that a worker will try to remove the 
            //same preset simultanously.!!!!
            System.Collections.Generic.IEnumerable<System.Linq.IGrouping<int, DriveModulePresetInfo>> groups =
                nodes.GroupBy(i => i.Id).Where(i => i.Count() > 1).Select(i => i);
            if (groups.Any())
            {
                DriveModuleLibraryException ex =
                    new DriveModuleLibraryException(
                        "Presets found in more than folder.  Presets cannot be shared between folders");
                foreach (System.Linq.IGrouping<int, DriveModulePresetInfo> g in groups)
                {
                    // For each copy, the names along its parent's Path are joined by "/", with
                    // repeated names dropped by Distinct. The copies are then joined with CRLF, so
                    // preset 7 placed in two folders yields one Data entry "Preset Key 7" listing
                    // both paths.
                    IEnumerable<string> names = g.Select(i =>
                        string.Join("/", i.Parent.Path.Select(x => x.Name).Distinct()));

                    string msgNames = string.Join("\r\n", names);

                    ex.Data.Add($"Preset Key {g.Key}", msgNames);
                }

                throw ex;
            }
        }

        private byte[] ToArray(RootFolder folders)
        {
            BinaryFormatter bf = new BinaryFormatter();
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, folders);
                data = ms.ToArray();
            }

            return data;
        }
    }
}
