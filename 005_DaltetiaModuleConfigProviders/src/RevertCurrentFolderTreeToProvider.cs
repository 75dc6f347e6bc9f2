/*
 * Restores the folder tree from one undo log entry by copying its serialized bytes over record 1
 * of the folder structure collection. The undo entries are the ones UpdateFoldersProvider writes
 * before each save.
 */
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class RevertCurrentFolderTreeToProvider
	{
		public void Execute(LiteDbConnection connection, int id)
		{
			var collDoc = connection.Db.GetCollection<RootFolderLiteDb>(Resources.UndoFolderStructureLogCollection);
			var match	= collDoc.FindById(id);
			if (match == null)
			{
				var err = new DriveModuleLibraryException($"Cannot find undo record {id}");
				err.Data.Add(Resources.KeyValueName, id);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}

			var toDocCollection = connection.Db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			// Record 1 must already exist, since its Folders is set without a null check. Only the
			// byte array is replaced: UpdatedOn keeps its old value, and the bytes are neither
			// deserialized nor checked here.
			var toDocRecord		= toDocCollection.FindById(1);
			toDocRecord.Folders	= match.Folders;
			if (! toDocCollection.Update(1, toDocRecord))
			{
				var err = new DriveModuleLibraryException($"Failed to revert to folder structure {id}");
				err.Data.Add(Resources.KeyValueName, id);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}
		}
	}
}
