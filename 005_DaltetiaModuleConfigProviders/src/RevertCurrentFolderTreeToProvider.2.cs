/*
 * Restores the live folder tree from an undo log entry. The entry is looked up by id in the undo
 * collection, and its serialized Folders bytes are written over record 1 of the folder structure
 * collection. A missing entry or a failed update throws DriveModuleLibraryException carrying the
 * id and the database path.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class RevertCurrentFolderTreeToProvider
    {
        public void Execute(LiteDbConnection connection, int id)
        {
            ILiteCollection<RootFolderLiteDb> collection = connection.Db.GetCollection<RootFolderLiteDb>(
                Resources.UndoFolderStructureLogCollection);

            RootFolderLiteDb match = collection.FindById(id);
            if (match == null)
            {
                DriveModuleLibraryException exception =
                    new DriveModuleLibraryException($"Cannot find undo record {id}");
                exception.Data.Add(Resources.KeyValueName, id);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }

            ILiteCollection<RootFolderLiteDb> newCollection =
                connection.Db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);

            // Only Folders is replaced, so record 1 keeps its other fields such as UpdatedOn. No
            // new undo entry is written, so a revert cannot itself be undone here.
            RootFolderLiteDb revert = newCollection.FindById(1);
            revert.Folders = match.Folders;

            if (!newCollection.Update(1, revert))
            {
                DriveModuleLibraryException exception =
                    new DriveModuleLibraryException($"Failed to revert to folder structure {id}");
                exception.Data.Add(Resources.KeyValueName, id);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }
        }
    }
}
