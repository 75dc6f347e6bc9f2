/*
 * Turns a master preset library file into a user library, working on a temporary copy. It opens
 * the copy through the connection factory and renames the root folder. Presets created by accounts
 * other than the current one and the authorised brands are pruned from the folder tree, and the
 * tree is saved. The copy is then reopened directly as a LiteDB database to delete the pruned
 * preset documents and their text notes, swap the master info collection for a fresh user info
 * document, and rebuild. Finally the copy replaces the original file. Access is gated by
 * SuperAdministratorSignedIn, which is checked first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using CountlyAnalytics;
using LiteDB;
using Daltetia.Database;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IConvertMaster2UserPresetRepoProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ConvertMaster2UserPresetLibraryProvider : IConvertMaster2UserPresetRepoProvider, IConvertPresetRepoProvider
    {
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactoryFac;
        private readonly ExportFactory<AllAuthorisedBrandInfoCollection> _authorizedBrandsFac;
        private readonly WindowsIdentityInfo _identity;

        [ImportingConstructor]
        public ConvertMaster2UserPresetLibraryProvider(
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connFactoryFac,
            WindowsIdentityInfo identity,
            ExportFactory<AllAuthorisedBrandInfoCollection> authorizedBrandsFac)
        {
            _dbFactory = dbFactory;
            _connFactoryFac = connFactoryFac;
            _identity = identity;
            _authorizedBrandsFac = authorizedBrandsFac;
        }

        /// <summary>
        /// Passes an empty archive name, which makes the other overload build the default root
        /// folder name.
        /// </summary>
        public void Convert(string sourceFilePath)
        {
            Convert( sourceFilePath, string.Empty);
        }

        public void Convert(string sourceFilePath, string archiveName)
        {
            if (!SuperAdministratorSignedIn)
            {
                var exception = new UnauthorizedAccessException(Properties.Resources.InsufficientsRights);
                throw exception;
            }

            // GetTempFileName creates an empty file, so the copy must overwrite it. All edits
            // below go to this copy, and the source file is only replaced at the end.
            var tempFilePath = Path.GetTempFileName();
            File.Copy(sourceFilePath, tempFilePath, true);
            IDriveModulePresetLibraryConnection connection;
            using (ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> f = _connFactoryFac.CreateExport())
            {
                // The factory export is disposed once the connection is obtained, but the
                // connection itself stays in use after the block.
                if (!f.Value.TryOpen(tempFilePath, out connection))
                {
                
                    throw new IOException();
                }
            }

            // Only master libraries are converted here; any other connection type raises
            // InvalidOperationException.
            var masterLibrary = connection as IMasterDriveModulePresetLibraryProvider;
            if (masterLibrary == null)
            {
                throw new InvalidOperationException();
            }

            var rootFolder = masterLibrary.FetchFolderTree();
            string rootFolderName;
            if (string.IsNullOrWhiteSpace(archiveName))
            {
                // The default name is built from the resource format using the library's current
                // root name and the current local time.
                rootFolderName =
                    string.Format(Properties.Resources.RootFolderDefaultNameFormat, rootFolder.Name,
                        DateTime.Now);
            }
            else
            {
                rootFolderName = archiveName;
            }
           
            var traverser = new FolderTraverser();
            List<Folder> foldersWithPresets = new List<Folder>();

            rootFolder.Name = rootFolderName;
 
            // The predicate matches folders that directly hold at least one preset, and
            // foldersWithPresets is the list handed in to receive them.
            traverser._where(rootFolder, f => f.SubItems.OfType<DriveModulePresetInfo>().Any(), foldersWithPresets);
            // Presets created by the current account or by any EvtalinAuthorisedBrandInfo id are
            // kept.
            var allowedCreators = new List<string> { CurrentUserSecuityPrincipal.AccountId };

            using (ExportLifetimeContext<AllAuthorisedBrandInfoCollection> brandsExport = _authorizedBrandsFac.CreateExport())
            {
                List<string> brandIds =
                    brandsExport.Value.OfType<EvtalinAuthorisedBrandInfo>()
                        .Select(i => i.Id).ToList();
                allowedCreators.AddRange(brandIds);
            }

            var toDeletePresetInfo = new List<DriveModulePresetInfo>();
            // A preset is pruned only when its creator account id is non-empty and not in
            // allowedCreators; presets with a null or empty account id are kept. Each pruned entry
            // is taken out of its folder and remembered so its documents can be deleted below.
            foreach (var folder in foldersWithPresets)
            {
                // The presets are copied to a list first because folder.Remove changes SubItems
                // while this loop runs.
                var presetInfos = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();

                foreach (var presetInfo in presetInfos)
                {
                    var preset = masterLibrary.FetchById(presetInfo.Id);
                    if (!allowedCreators.Contains(preset.Authorisation.AccountId) && !string.IsNullOrEmpty(preset.Authorisation.AccountId))
                    {
                        folder.Remove(presetInfo);
                        toDeletePresetInfo.Add(presetInfo);
                    }
                }
            }

            ((IDriveModulePresetLibraryAmendable)connection).Update(rootFolder);
            // The pruned tree is saved before the library is disposed and the same temp file is
            // opened again through the database provider.
            masterLibrary.DisposeOf();
            ILiteDatabase database;
            using (ExportLifetimeContext<ISecureLiteDatabaseProvider> dbExport = _dbFactory.CreateExport())
            {
                database = dbExport.Value.Open(tempFilePath);
            }

            // Three collections are involved: attachment info keyed by preset id, note
            // attachments, and the preset documents themselves.
            var table = database.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(Properties.Resources.PresetAttachmentsInfoCollection, BsonAutoId.ObjectId);
            var tableResouces= database.GetCollection<NoteAttachmentLiteDb>(Properties.Resources.PresetNoteAttachmentCollection, BsonAutoId.ObjectId);
            var tablePresets = database.GetCollection<DriveModuleLibraryPresetLiteDb>(Properties.Resources.PresetCollection, BsonAutoId.ObjectId);
            // For each pruned preset, the preset document is deleted first, then every text note
            // listed in its attachment info. A preset without attachment info is skipped once its
            // document is gone.
            foreach (var deletedPreset in toDeletePresetInfo)
            {

                tablePresets.Delete(deletedPreset.Id);
                var attachmentsInfo = table.FindById(deletedPreset.Id);
                if (attachmentsInfo == null)
                {
                    continue;
                }

                foreach (var presetAttachementInfo in attachmentsInfo.Attachments)
                {
                    switch (presetAttachementInfo.PresetType)
                    {
                        case PresetAttachmentType.Image:
                            throw new NotImplementedException();

                        case PresetAttachmentType.TextNote:
                            var note = tableResouces.FindOne(i => i.Id == presetAttachementInfo.ResourceId);
                            tableResouces.Delete(note.Id);
                            break;

                        default:
                            throw new NotImplementedException();
                    }

                }
            }

            // Dropping the master info collection matters to
            // IdentifyPresetLibraryFileLiteDbProvider, which reports Unknown when both the master
            // and user info collections exist.
            database.DropCollection(Properties.Resources.MasterLibraryInfo);
            database.DropCollection(Properties.Resources.UndoFolderStructureLogCollection);
            database.GetCollection<RootFolderLiteDb>(Properties.Resources.UndoFolderStructureLogCollection, BsonAutoId.ObjectId);
            // Each conversion gets a new RepositoryId and records the current Windows user name
            // and machine name.
            var libraryInfo = new UserLibraryInfoLiteDb()
            {
                CreatedOn = DateTime.Now,
                UserName = _identity.UserName,
                RepositoryId = Guid.NewGuid(),
                MachineName = Environment.MachineName
            };
            // LiteDB's Upsert returns true on insert and false when it updated an existing
            // document, so false raises DriveModuleLibraryException.
            var upsert = database.GetCollection<UserLibraryInfoLiteDb>(Properties.Resources.UserLibraryInfo, BsonAutoId.ObjectId).Upsert(libraryInfo);
            if (!upsert)
            {
                throw new DriveModuleLibraryException(Properties.Resources.FailedToInsertLibraryInfoDoc);
            }
            using (ExportLifetimeContext<ISecureLiteDatabaseProvider> rebuildExport = _dbFactory.CreateExport())
            { rebuildExport.Value.Rebuild(database);
            }

            // The database is disposed before the temp file is copied back over the source and
            // then deleted.
            database.Dispose();
            File.Copy(tempFilePath,sourceFilePath,true);
            File.Delete(tempFilePath);
        }

        /// <summary>
        /// AuthorisedUserType declares no super administrator and no sign-in produces one, so the
        /// conversion is always refused.
        /// </summary>
        private static bool SuperAdministratorSignedIn => false;
    }
}
