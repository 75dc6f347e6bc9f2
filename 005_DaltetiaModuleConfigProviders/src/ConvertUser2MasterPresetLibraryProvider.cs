/*
 * Turns a user preset library file into a master library, editing the source file in place. It
 * opens the file through the connection factory, requires a user library, renames the root folder,
 * prunes presets from unapproved creators and saves the tree. It then reopens the file directly as
 * a LiteDB database. There it deletes pruned preset documents and their text notes and gives every
 * kept preset a new serial number and the current account as owner. It also replaces the user info
 * collection with a master info document, empties the undo and provisional collections, and
 * rebuilds. Access is gated by SuperAdministratorSignedIn, which is checked first.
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
    [Export(typeof(IConvertUser2MasterPresetRepoProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ConvertUser2MasterPresetLibraryProvider : IConvertUser2MasterPresetRepoProvider, IConvertPresetRepoProvider
    {
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connFactoryFac;
        private readonly ExportFactory<AllAuthorisedBrandInfoCollection> _authorizedBrandsFac;
        private readonly WindowsIdentityInfo _identity;

        [ImportingConstructor]
        public ConvertUser2MasterPresetLibraryProvider(
            ExportFactory<ISecureLiteDatabaseProvider> dbFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connFactoryFac,
            ExportFactory<AllAuthorisedBrandInfoCollection> authorizedBrandsFac,
            WindowsIdentityInfo identity)
        {
            _dbFactory = dbFactory;
            _connFactoryFac = connFactoryFac;
            _authorizedBrandsFac = authorizedBrandsFac;
            _identity = identity;
        }

        /// <summary>
        /// This overload raises NotSupportedException; only the single-argument Convert performs
        /// the conversion.
        /// </summary>
        public void Convert(string sourceFilePath, string archiveName)
        {
            throw new NotSupportedException();
        }


        public void Convert(string sourceFilePath)
        {
            if (!SuperAdministratorSignedIn)
            {
                var exception = new UnauthorizedAccessException(Properties.Resources.InsufficientsRights);
                throw exception;
            }

            // There is no temporary copy here, so every step below writes straight to the file at
            // sourceFilePath.
            IDriveModulePresetLibraryConnection connection;
            using (ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> f = _connFactoryFac.CreateExport())
            {
                if (!f.Value.TryOpen(sourceFilePath, out connection))
                {
                    throw new IOException();
                }
            }

            // A connection that is not a user library is disposed before InvalidOperationException
            // is raised.
            var userLibrary = connection as IUserDriveModulePresetLibraryProvider;
            if (userLibrary == null)
            {
                connection.DisposeOf();
                throw new InvalidOperationException();
            }

            var rootFolder = userLibrary.FetchFolderTree();
            // The root name always comes from the resource format with the old root name and the
            // current local time; no caller-supplied name is possible.
            string rootFolderName = string.Format(Properties.Resources.RootFolderDefaultNameFormat, rootFolder.Name,
                DateTime.Now);
            var traverser = new FolderTraverser();
            List<Folder> foldersWithPresets = new List<Folder>();
            rootFolder.Name = rootFolderName;
            // The predicate matches folders that directly hold at least one preset, and
            // foldersWithPresets receives them.
            traverser._where(rootFolder, f => f.SubItems.OfType<DriveModulePresetInfo>().Any(), foldersWithPresets);
            // Holds the current account id, and the block below adds the id of every
            // EvtalinAuthorisedBrandInfo in the authorised brand collection.
            var approvedLevels = new List<string> { CurrentUserSecuityPrincipal.AccountId };

            using (ExportLifetimeContext<AllAuthorisedBrandInfoCollection> brandsExport = _authorizedBrandsFac.CreateExport())
            {
                List<string> brandIds =
                    brandsExport.Value.OfType<EvtalinAuthorisedBrandInfo>()
                        .Select(i => i.Id).ToList();
                approvedLevels.AddRange(brandIds);
            }

            var toDeletePresetInfo = new List<DriveModulePresetInfo>();
            var toReownPresets = new List<DriveModulePresetInfo>();
            // Each preset goes either to toDeletePresetInfo, when its account id is non-empty and
            // not approved, or to toReownPresets, so presets with a null or empty account id are
            // reowned. For example, a preset created by an unlisted account is removed from its
            // folder and later deleted, while one created by a listed brand is kept and
            // reassigned.
            foreach (var folder in foldersWithPresets)
            {
                // The presets are copied first so folder.Remove can change SubItems while the
                // inner loop runs.
                var presetInfos = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();

                foreach (var presetInfo in presetInfos)
                {
                    var preset = userLibrary.FetchById(presetInfo.Id);
                    if (!approvedLevels.Contains(preset.Authorisation.AccountId) && !string.IsNullOrEmpty(preset.Authorisation.AccountId))
                    {
                        folder.Remove(presetInfo);
                        toDeletePresetInfo.Add(presetInfo);
                        
                    }
                    else
                        toReownPresets.Add(presetInfo);
                }
            }

            ((IDriveModulePresetLibraryAmendable)connection).Update(rootFolder);
            // The tree is saved before the library is disposed and the same file is reopened
            // through the database provider.
            userLibrary.DisposeOf();
            ILiteDatabase database = null;
            try
            {
                using (ExportLifetimeContext<ISecureLiteDatabaseProvider> dbExport = _dbFactory.CreateExport())
                {
                    database = dbExport.Value.Open(sourceFilePath);
                }

                var table = database.GetCollection<DriveModuleLibraryPresetAttachmentsInfoLiteDb>(
                    Properties.Resources.PresetAttachmentsInfoCollection, BsonAutoId.ObjectId);
                var tableResouces = database.GetCollection<NoteAttachmentLiteDb>(
                    Properties.Resources.PresetNoteAttachmentCollection, BsonAutoId.ObjectId);
                var tablePresets =
                    database.GetCollection<DriveModuleLibraryPresetLiteDb>(Properties.Resources.PresetCollection,
                        BsonAutoId.ObjectId);
                // Deletes the preset document first, then any text notes listed in its attachment
                // info. A preset without attachment info stops after the document deletion.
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
                                var note =
                            tableResouces.FindOne(i => i.Id == presetAttachementInfo.ResourceId);
                                tableResouces.Delete(note.Id);
                                break;

                            default:
                                throw new NotImplementedException();
                        }
                    }
                }



                // Every kept preset gets a fresh SerialNo and the current account as its owner,
                // and its document is written back with Update.
                foreach (var reownedPreset in toReownPresets)
                {
                    var presetDocument = tablePresets.FindById(reownedPreset.Id);
                    presetDocument.SerialNo = Guid.NewGuid();
                    presetDocument.Authorisation.AccountId = CurrentUserSecuityPrincipal.AccountId;
                    tablePresets.Update(presetDocument);
                }
                // The user info collection is dropped so IdentifyPresetLibraryFileLiteDbProvider
                // finds only the master info collection once the document below is inserted; with
                // both present it would report Unknown.
                database.DropCollection(Properties.Resources.UserLibraryInfo);
                // These collections are emptied but not dropped.
                ClearCollection(database, Properties.Resources.UndoFolderStructureLogCollection);
                ClearCollection(database, Properties.Resources.ProvisionalPresetAttachmentCollection);
                ClearCollection(database, Properties.Resources.ProvisionalPresetNoteAttachmentCollection);
                ClearCollection(database, Properties.Resources.ProvisionalPresetsCollection);

                // The master info stores the new root name as RepositoryName, a new RepositoryId,
                // and the current account's id and HideLevel.
                var libraryInfo = new MasterLibraryInfoLiteDb()
                {

                    RepositoryName = rootFolderName,
                    UserName = _identity.UserName,
                    MachineName = Environment.MachineName,
                    RepositoryId = Guid.NewGuid(),
                    AccountId = CurrentUserSecuityPrincipal.AccountId,
                    HideLevel = CurrentUserSecuityPrincipal.HideLevel,
                    CreatedOn = DateTime.Now
                };
                // Upsert returns false when it updated an existing document instead of inserting
                // one, and that case raises DriveModuleLibraryException.
                var upsert = database.GetCollection<MasterLibraryInfoLiteDb>(Properties.Resources.MasterLibraryInfo, BsonAutoId.ObjectId).Upsert(libraryInfo);
                if (!upsert)
                {
                    throw new DriveModuleLibraryException(Properties.Resources.FailedToInsertLibraryInfoDoc);
                }

                using (ExportLifetimeContext<ISecureLiteDatabaseProvider> rebuildExport = _dbFactory.CreateExport())
                {
                    rebuildExport.Value.Rebuild(database);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The database opened in the try block is disposed whether the steps succeed or
                // throw.
                database.DisposeOf();
            }
        }

        /// <summary>
        /// Deletes every document in the named collection but keeps the collection itself. A
        /// collection that does not exist is left absent and not created.
        /// </summary>
        private void ClearCollection(ILiteDatabase db, string collectionName)
        {
            if (db.CollectionExists(collectionName))
            {
                db.GetCollection( collectionName, BsonAutoId.ObjectId).DeleteAll();
            }
        }

        /// <summary>
        /// AuthorisedUserType declares no super administrator and no sign-in produces one, so the
        /// conversion is always refused.
        /// </summary>
        private static bool SuperAdministratorSignedIn => false;
    }
}
