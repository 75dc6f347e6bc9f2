/*
 * Shared steps for the export tasks, each working on an open LiteDB database of the copied
 * library. They drop session collections, delete presets that no folder refers to, insert the
 * import intent and the export-source record, and detect the library type. AscertainLibraryType
 * must run before the type flags are read; until then both flags are false, so
 * IsLibraryTypeUnknown is true.
 */
using LiteDB;
using LiteDB.Engine;
using Daltetia.ModuleConfig.Providers.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    public abstract class ExportPresetLibraryTaskBase
    {
        /// <summary>
        /// The four collection names come from resources, and the bool results of DropCollection
        /// are ignored.
        /// </summary>
        protected void DropCollections(ILiteDatabase db)
        {
            db.DropCollection(Resources.UndoFolderStructureLogCollection);
            db.DropCollection(Resources.ProvisionalPresetAttachmentCollection);
            db.DropCollection(Resources.ProvisionalPresetNoteAttachmentCollection);
            db.DropCollection(Resources.ProvisionalPresetsCollection);
        }

        /// <summary>
        /// Example: database ids {1, 2, 3, 5} and tree ids {2, 5, 7} give the vacant set {1, 3}, so
        /// documents with _id 1 or 3 are deleted and 7 is ignored; Except also removes duplicates.
        /// </summary>
        protected void RemoveUnusedPresets(ILiteDatabase conn, int[] presetsInFolderStructure)
        {
            //Get Ids of Presets Present on database
            //And Remove Vacant Presets
            IEnumerable<int> presetsInDb = conn.GetCollection<DriveModuleLibraryPresetLiteDb>(Resources.PresetCollection, BsonAutoId.ObjectId).FindAll().Select(i => i.Id);
            // The query is lazy and is enumerated twice, by Any and by the BsonArray, both times
            // before any delete.
            IEnumerable<int> vacantPresetsInDatabase = presetsInDb.Except<int>(presetsInFolderStructure);

            if (vacantPresetsInDatabase.Any())
            {
                BsonArray presetIds = new BsonArray(vacantPresetsInDatabase.Select(a => new BsonValue(a)));
                BsonExpression vacantQueryLookupExpression = Query.In("_id", presetIds);

                // The same preset _id list is applied to the attachments-info, note-attachment and
                // preset collections, with presets deleted last.
                int deleteCount = conn.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(Resources.PresetAttachmentsInfoCollection, BsonAutoId.ObjectId).DeleteMany(vacantQueryLookupExpression);
                deleteCount = conn.GetCollection<NoteAttachmentLiteDb>(Resources.PresetNoteAttachmentCollection, BsonAutoId.ObjectId).DeleteMany(vacantQueryLookupExpression);
                deleteCount = conn.GetCollection<DriveModuleLibraryPresetLiteDb>(Resources.PresetCollection, BsonAutoId.ObjectId).DeleteMany(vacantQueryLookupExpression);
            }
        }

        protected void Insert(ILiteDatabase dbConn, PresetLibraryImportIntention intention)
        {
            var PresetLibraryImportIntention = dbConn.GetCollection<PresetLibraryImportIntention>("Intent", BsonAutoId.ObjectId);
            PresetLibraryImportIntention.Insert(intention);
        }

        /// <summary>
        /// Records who ran the export, on which machine and operating system, and when, together
        /// with the id the library had before the export renewed it.
        /// </summary>
        protected void InsertSourceInfo(ILiteDatabase dbConn, Guid sourceLibraryId)
        {
            var PresetLibraryImportIntention = dbConn.GetCollection<ExportSourceInformation>("ExportSource", BsonAutoId.ObjectId);
            ExportSourceInformation exportSourceInformation = new ExportSourceInformation
            {
                Name = Environment.UserName,
                MachineName = Environment.MachineName,
                Is64BitOperatingSystem = Environment.Is64BitOperatingSystem,
                TimeStamp = DateTime.Now,
                VersionString = Environment.OSVersion.Version.ToString(),
                Platform = Environment.OSVersion.Platform,
                SourceLibraryId = sourceLibraryId
            };

            PresetLibraryImportIntention.Insert(exportSourceInformation);
        }

        #region -< Library Type Identifier Methods >-

        protected bool IsUserLibrary { get; private set; }

        protected bool IsMasterLibrary { get; private set; }

        protected bool IsLibraryTypeUnknown { get => !IsUserLibrary && !IsMasterLibrary; }

        /// <summary>
        /// Both flags can be true at once; when neither is true, the type is unknown, and both
        /// export tasks then end as Cancelled.
        /// </summary>
        protected void AscertainLibraryType(ILiteDatabase dbConn)
        {
            var colNames = dbConn.GetCollectionNames().ToList();

            IsUserLibrary = colNames.Contains(Resources.UserLibraryInfo);
            IsMasterLibrary = colNames.Contains(Resources.MasterLibraryInfo);
        }

        #endregion -< Library Type Identifier Methods >-
    }
}
