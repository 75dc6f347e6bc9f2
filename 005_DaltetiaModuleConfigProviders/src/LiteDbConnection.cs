/*
 * Holds one open LiteDB database for a library file, with its path, repo info and the typed
 * collections that the repos read and write. Initialize must be called first; it stores the
 * database and fetches six collections from it. CopyTo closes the database to free the file,
 * copies it, then reopens it and fetches the collections again, because the old handles belong to
 * the closed database. Dispose closes the current database once.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Daltetia.Database;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class LiteDbConnection : IDisposable
	{
		private bool _disposed;
		private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;

		[ImportingConstructor]
		public LiteDbConnection(ExportFactory<ISecureLiteDatabaseProvider> provider)
		{
			_dbFactory = provider;
		}

		public LiteDB.ILiteDatabase Db { get; private set; }
		public RepoInfo Info { get; private set; }
		/// <summary>
		/// These collection handles are tied to the current Db and are replaced whenever
		/// PrepareCollections runs.
		/// </summary>
		public LiteDB.ILiteCollection<DriveModuleLibraryPresetLiteDb> Presets { get; private set; }
		public LiteDB.ILiteCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb> PresetAttachmentsInfo { get; private set; }
		public LiteDB.ILiteCollection<ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb> ProvisionalPresetsAttachmentsInfo { get; private set; }
		public LiteDB.ILiteCollection<NoteAttachmentLiteDb> PresetNoteAttachments { get; private set; }
		public LiteDB.ILiteCollection<ProvisionalNoteAttachmentLiteDb> ProvisionalPresetNoteAttachments { get; private set; }
		public LiteDB.ILiteCollection<ProvisionalPresetLiteDb> ProvisionalPresets { get; private set; }
		public string Path { get; private set; }

		/// <summary>
		/// The source file stays locked while open, so it is closed first and only reopened after
		/// the copy. Db is reopened and the collections fetched again even when the copy fails.
		/// </summary>
		public void CopyTo(string destinationFilePath)
		{
			{
				Db.Dispose(); // releases all locks

				using (ExportLifetimeContext<ISecureLiteDatabaseProvider> ctx = _dbFactory.CreateExport())
				{
					try
					{
						// Passing true overwrites an existing file at the destination.
						File.Copy(Path, destinationFilePath, true);

						// The copy is opened through the same provider and closed straight away.
						// If that open throws, the exception leaves CopyTo only after the finally
						// below has reopened the source.
						using (LiteDB.ILiteDatabase dest = ctx.Value.Open(destinationFilePath))
						{
						}
					}
					finally
					{
						// Runs even when the copy fails, so Db is reopened on the source file
						// unless this reopen itself throws.
						Db = ctx.Value.Open(Path);
						PrepareCollections(Db);
					}
				}
			}
		}


		public void Initialize(LiteDB.ILiteDatabase db, string path, RepoInfo info)
		{
			Info = info;
			Path = path;
			Db = db;
			PrepareCollections(db);
		}

		/// <summary>
		/// Reads Db, not the db parameter. Both refer to the same database in every call here,
		/// because Initialize sets Db first and CopyTo passes Db.
		/// </summary>
		private void PrepareCollections(LiteDB.ILiteDatabase db)
		{
			Presets = Db.GetCollection<DriveModuleLibraryPresetLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetCollection);
			ProvisionalPresets = Db.GetCollection<ProvisionalPresetLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetsCollection);
			PresetNoteAttachments = Db.GetCollection<NoteAttachmentLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetNoteAttachmentCollection);
			ProvisionalPresetNoteAttachments = Db.GetCollection<ProvisionalNoteAttachmentLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetNoteAttachmentCollection);
			ProvisionalPresetsAttachmentsInfo = Db.GetCollection<ProvisionalDriveModuleLibraryPresetAttachmentsInfoLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.ProvisionalPresetNoteAttachmentInfoCollection);
			PresetAttachmentsInfo = Db.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(Daltetia.ModuleConfig.Providers.Properties.Resources.PresetAttachmentsInfoCollection);
		}

		/// <summary>
		/// The flag turns a second call into a no-op. Db is null-checked because Dispose may run
		/// before Initialize has set it.
		/// </summary>
		public void Dispose()
		{
			if (!this._disposed)
            {
				Db?.Dispose();
				this._disposed = true;
            }
		}
	}
}
