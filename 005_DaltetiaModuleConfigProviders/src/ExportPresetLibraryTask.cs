/*
 * Builds, in the background, an export copy of a whole preset library. The source is copied to a
 * temporary file, session collections are dropped, and the library-info record gets a new
 * repository id. Presets that the library's own folder tree does not reach are then deleted, and
 * the import intent and source info are added. Initialize must run before Start, which runs Work
 * on a thread-pool thread. Here the folder tree is read from the copy and not replaced, the
 * changes are committed before the rebuild, and the database is closed before the post-build
 * action receives the file.
 */
using LiteDB;
using LiteDB.Engine;
using Daltetia.Database;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig.Providers.Properties;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// NonShared gives every import its own instance, so the state stored by Initialize belongs to
    /// one export only.
    /// </summary>
    [Export(typeof(IExportPresetLibraryTask))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ExportPresetLibraryTask : ExportPresetLibraryTaskBase, IExportPresetLibraryTask, ISequentialBackgroundTask
    {
        #region Member Fields

        /// <summary>
        /// Set by Initialize without validation, so a null value fails only inside Work, where
        /// Start's catch turns the failure into Cancelled.
        /// </summary>
        private IDriveModulePresetLibraryConnection _sourceLibrary;
        private IExportPresetLibraryPostBuildProvider _postBuildAction;

        private readonly ITemporaryFilesProvider _temporaryFilesProvider;
        /// <summary>
        /// Each CreateExport call returns a new part that lives until that export is disposed.
        /// </summary>
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connectionFactory;
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;
        #endregion Member Fields

        [ImportingConstructor]
        internal ExportPresetLibraryTask(ITemporaryFilesProvider temporaryFilesProvider, ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connectionFactory, ExportFactory<ISecureLiteDatabaseProvider> dbFactory)
        {
            _temporaryFilesProvider = temporaryFilesProvider;
            _connectionFactory = connectionFactory;
            _dbFactory = dbFactory;
        }

        public void Initialize(string title, string initialSummary, IDriveModulePresetLibraryConnection sourceLibrary, IExportPresetLibraryPostBuildProvider postBuildAction)
        {
            Title = title;
            Summary = initialSummary;
            _sourceLibrary = sourceLibrary;
            _postBuildAction = postBuildAction;
        }

        #region - [ISequentialBackgroundTask Members] -

        public string Title { get; private set; }
     
        public string Summary { get; private set; }

        /// <summary>
        /// Never assigned in this class, so it stays null.
        /// </summary>
        public object ResultViewModel { get; private set; }

        /// <summary>
        /// These callbacks are invoked from the worker thread without null checks, so every one
        /// that Work raises must be set before Start.
        /// </summary>
        public Action<int> ProgressChanged { get; set; }

        public Action<string> ProgressMessageChanged { get; set; }
        
        public Action Completed { get; set; }
        
        public Action Cancelled { get; set; }
        
        public Action Failed { get; set; }

        /// <summary>
        /// Nothing to release here; Work's using blocks dispose the temporary file and the database
        /// exports.
        /// </summary>
        public void CleanUp()
        {

        }

        #endregion - [ISequentialBackgroundTask Members] -

        #region - [IBackgroundTAsk Members] -

        public void Start(CancellationToken token)
        {
            // The token is checked inside Work, so a cancel before scheduling still raises Cancelled.
            Task.Run(() =>
            {
                try
                {
                    Work(token);
                }
                catch (Exception)
                {
                    // The task queue's Failed needs a result view model, which this task has none
                    // of, so a failure ends the task as cancelled.
                    Cancelled();
                }
            });
        }

        /// <summary>
        /// Public, so it can also be called directly; called that way, it runs on the caller's
        /// thread and its exceptions reach the caller instead of becoming Cancelled.
        /// </summary>
        public void Work(CancellationToken token)
        {
            // Replaced by the info record's previous id; at least one info branch runs once the
            // unknown-type check has passed, and if both run, the master id wins.
            Guid oldId = Guid.Empty;

            // Disposed on every exit, including each early Cancelled return.
            using (ITemporaryFile destTmp = _temporaryFilesProvider.Create())
            {
                // The export's value is unused; only its lifetime spans the work.
                using (_connectionFactory.CreateExport())
                {
                    //Verify Cancel
                    if (token.IsCancellationRequested)
                    {
                        Cancelled();
                        return;
                    }

                    ProgressChanged(1);
                    ProgressMessageChanged(Resources.PreparingExporting);

                    // Every later change is made to this copy, which is opened from the same path
                    // below.
                    _sourceLibrary.CopyTo(destTmp.FullName);

                    // Blocks the worker thread for two seconds before the next cancel check, so a
                    // cancel made during that wait is still seen.
                    Task.Delay(2000).Wait();

                    //Verify Cancel
                    if (token.IsCancellationRequested)
                    {
                        Cancelled();
                        return;
                    }

                    using (var dbFactory = _dbFactory.CreateExport())
                    {
                        using (var dbConn = dbFactory.Value.Open(destTmp.FullName))
                        {
                            // Sets the type flags from the copy's collection names; they are read
                            // only after this call.
                            AscertainLibraryType(dbConn);

                            if (IsLibraryTypeUnknown)
                            {
                                Cancelled();
                                return;
                            }

                            ProgressChanged(40);
                            ProgressMessageChanged(Resources.RemovingSessionInfo);

                            //Remove Session Info /
                            //Tables Containing session information, temporary in nature, Root folders/and others
                            DropCollections(dbConn);

                            if (IsUserLibrary)
                            {
                                //Get Info about Library Being Exported
                                var liteUserLibraryInfoLiteDbs = dbConn.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo, BsonAutoId.ObjectId);
                                // If no document with id 1 exists, FindById returns null, the next
                                // line throws, and Start's catch reports Cancelled.
                                UserLibraryInfoLiteDb userLibraryInfoLiteDb = liteUserLibraryInfoLiteDbs.FindById(1);

                                // The old id is later stored as SourceLibraryId by
                                // InsertSourceInfo, while the new Guid gives the copy its own
                                // identity.
                                oldId = userLibraryInfoLiteDb.RepositoryId;

                                userLibraryInfoLiteDb.RepositoryId = Guid.NewGuid();
                                userLibraryInfoLiteDb.CreatedOn = DateTime.Now;
                                userLibraryInfoLiteDb.MachineName = Environment.MachineName;
                                userLibraryInfoLiteDb.UserName = Environment.UserName;

                                //Apply changes
                                if (!liteUserLibraryInfoLiteDbs.Update(userLibraryInfoLiteDb))
                                {
                                    // Update returns false when nothing matched, and the task then
                                    // stops before the post-build step.
                                    Cancelled();
                                    return;
                                }
                            }

                            if (IsMasterLibrary)
                            {
                                //Get Info about Library Being Constructed
                                var libraryInfoLiteDbs = dbConn.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo, BsonAutoId.ObjectId);
                                // Renews the master record in the same way and also empties its
                                // publication list.
                                MasterLibraryInfoLiteDb masterLibraryInfoLiteDb = libraryInfoLiteDbs.FindById(1);

                                //Clear Any Publications Master Library Info Object Contains
                                masterLibraryInfoLiteDb.Publications.Clear();

                                masterLibraryInfoLiteDb.MachineName = Environment.MachineName;
                                masterLibraryInfoLiteDb.UserName = Environment.UserName;
                                oldId = masterLibraryInfoLiteDb.RepositoryId;
                                masterLibraryInfoLiteDb.RepositoryId = Guid.NewGuid();
                                masterLibraryInfoLiteDb.CreatedOn = DateTime.Now;

                                //Apply changes
                                if (!libraryInfoLiteDbs.Update(masterLibraryInfoLiteDb))
                                {
                                    Cancelled();
                                    return;
                                }
                            }

                            //Fetch Presently Exported Library Treeview
                            RetrieveRootFolderTreeProvider retrieveFolderStructure = new RetrieveRootFolderTreeProvider();
                            // The tree is read from the copy after the session collections have
                            // been dropped, and its preset ids decide which presets survive the
                            // purge.
                            RootFolder root = retrieveFolderStructure.Fetch(dbConn);
                            root._createdOn = DateTime.Now;

                            PresetIdsEnumeratorProvider pre = new PresetIdsEnumeratorProvider();

                            ProgressChanged(60);
                            ProgressMessageChanged(Resources.PurgingExport);

                            //Generate Unique Array of Ids (Psk and Vk) of Presets in the folder structure
                            int[] activeFolderPresetIds = pre.GetEnumerator(root).ToArray();

                            //Get Ids of Presets Present on database
                            //And Remove Vacant Presets
                            RemoveUnusedPresets(dbConn, activeFolderPresetIds);

                            ProgressChanged(90);

                            //IMPORTANT::
                            //Add Intention to Library Database
                            //Intention Is Simple Presetlibrary Sometimes Needs to Modify And Update User's
                            //Library without Change is Effecting so this Basic begin Used
                            //To Define where Imported Presets To By the Library Definer
                            PresetLibraryImportIntention intention = new PresetLibraryImportIntention();
                            // The intent carries InstallAsLibraryTarget and then
                            // InsertIntoFolderTarget, and it is stored in the Intent collection.
                            intention.Targets.Add(new InstallAsLibraryTarget());
                            intention.Targets.Add(new InsertIntoFolderTarget());

                            //Save Changes
                            Insert(dbConn, intention);
                            // Stores the previous repository id together with the exporting user
                            // and machine.
                            InsertSourceInfo(dbConn, oldId);

                            ProgressChanged(92);
                            ProgressMessageChanged(Resources.RebuildingExport);

                            // Commit and Rebuild both run while the connection is open; the using
                            // blocks close it right after.
                            dbConn.Commit();
                            dbFactory.Value.Rebuild(dbConn);
                        }
                    }

                    // Reached only after the database exports are disposed, so the post-build
                    // action gets a closed database file that stays in place until destTmp's using
                    // block ends.
                    ProgressChanged(94);
                    ProgressMessageChanged(Resources.FinalizingExport);

                    // The action must finish with the file, or copy it, before it returns, because
                    // destTmp is disposed afterwards.
                    _postBuildAction.Execute(this, destTmp.Info);

                    // Raised only after the post-build action returns; an exception there ends the
                    // task as Cancelled instead.
                    Completed();
                }
            }
        }


        #endregion - [IBackgroundTask Members] -
    }
}
