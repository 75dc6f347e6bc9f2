/*
 * Saves a preset folder tree as a binary-serialized byte array in record 1 of the folder structure
 * collection. Both overloads first check that no preset Id appears in more than one folder, and
 * throw before any write if one does. The LiteDbConnection overload also copies the current bytes
 * and timestamp into the undo log before overwriting. RevertCurrentFolderTreeToProvider can later
 * restore those bytes. RetrieveRootFolderTreeProvider reads the bytes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>Responsible for storing folder tree for pre-sets.</summary>
	internal sealed class UpdateFoldersProvider
	{
		public void Update(LiteDbConnection connection, RootFolder folders)
		{
			// Validation comes before the undo log write, so a rejected tree leaves both the log
			// and the stored tree unchanged.
			Validate(folders); // Don't persist if there are findings.
			var db = connection.Db;
			if (db == null)
				throw new ObjectDisposedException(nameof(LiteDbConnection), "The preset library has been deleted or closed");

			var collDoc	  = db.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			var match	  = collDoc.FindById(1);

			// #. Push current state to undo log.
			var undoLog		   = db.GetCollection<RootFolderLiteDb>(Resources.UndoFolderStructureLogCollection);
			// The undo entry copies the state being replaced, before match is changed below, so
			// the log keeps the previous tree rather than the new one.
			var logFolders	   = new RootFolderLiteDb { Folders = match.Folders, UpdatedOn = match.UpdatedOn};
			if (! undoLog.Upsert(logFolders))
			{
				var err = new DriveModuleLibraryException(Resources.FailedToUpdateUndoFolderStructureRec);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}

			// #. Persist changes and update timestamp.
			match.UpdatedOn	 = DateTime.Now;
			var bytes		 = ToArray(folders);
			match.Folders    = bytes;
			if (! collDoc.Update(1, match))
			{
				var err = new DriveModuleLibraryException(Resources.UpdateFolderStructDocFailed);
				err.Data.Add(Resources.KeyValueName, 1);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}
		}

		/// <summary>
		/// Unlike the overload above, this one writes no undo entry, makes no null check on the
		/// database, and throws without Data entries.
		/// </summary>
		public void Update(ILiteDatabase connection, RootFolder folders)
		{
			Validate(folders); // Don't persist if there are findings.

			var collDoc		 = connection.GetCollection<RootFolderLiteDb>(Resources.FolderStructureCollection);
			var match		 = collDoc.FindById(1);
			var bytes		 = ToArray(folders);
			match.UpdatedOn	 = DateTime.Now;
			match.Folders    = bytes;
			if (!collDoc.Update(1, match))
			{
				throw new DriveModuleLibraryException(Resources.UpdateFolderStructDocFailed);
			}
		}

		/// <summary>Ensure no preset appears in more than one folder.</summary>
		private void Validate(RootFolder folders)
		{
			// Build presets lookup.
			PreOrderTreeTraversalProvider t		   = new PreOrderTreeTraversalProvider();
			List<DriveModulePresetInfo> requiredToBeValid = new List<DriveModulePresetInfo>();
			t.ParsePresets(folders, requiredToBeValid.Add);
			// Groups every preset found by pre-order traversal by Id. Any group larger than one
			// means the same preset sits in two places in the tree.
			var dupPresets = requiredToBeValid.GroupBy(i => i.Id).Where(i => i.Count() > 1).Select(i => i); 
			if (dupPresets.Any())
			{
				DriveModuleLibraryException err = new DriveModuleLibraryException("Presets found in more than folder.  Presets cannot be shared between folders");
				foreach (var dups in dupPresets)
				{
					// Extract where the dups are
					IEnumerable<string> folderPaths = dups.Select(i => string.Join("/", i.Parent.Path.Select(x => x.Name).Distinct()));
					var combined = string.Join("\r\n", folderPaths);
					err.Data.Add($"Preset Key {dups.Key}", combined);
				}
				throw err;
			}
		}

		/// <summary>Serialize folder tree to a binary format in anticipation for persistence.</summary>
		private byte[] ToArray(RootFolder folders)
		{
			// The whole RootFolder graph is serialized. RetrieveRootFolderTreeProvider reads it
			// back through a binder that accepts only a fixed list of types, so any new type
			// stored in the tree must be added there too, or reading fails.
			var formatter = new BinaryFormatter();
			byte[] bytes;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				formatter.Serialize(memoryStream, folders);
				bytes = memoryStream.ToArray();
			}
			return bytes;
		}
	}
}
