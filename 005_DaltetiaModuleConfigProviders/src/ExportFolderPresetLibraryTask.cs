/*
 * Builds, in the background, an export library that holds one folder and only the presets that
 * folder's tree refers to. Initialize stores the folder, the source library and the post-build
 * action; Start then runs Work on a thread-pool thread. Work copies the whole source library to a
 * temporary file and writes a clone of the folder, under a new root, into that copy. It then drops
 * session collections, gives the copy a new repository id, deletes unreferenced presets, adds the
 * import intent and source info, rebuilds the database and passes the file to the post-build
 * action.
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
    /// NonShared gives every import its own instance, so the per-export fields set by Initialize
    /// are never shared between two exports.
    /// </summary>
    [Export(typeof(IExportPresetLibraryFolderTask))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ExportFolderPresetLibraryTask : ExportPresetLibraryTaskBase, IExportPresetLibraryFolderTask, ISequentialBackgroundTask
    {
        #region Member Fields

        /// <summary>
        /// These three are set only by Initialize and read by Work, so Initialize must run before
        /// Start.
        /// </summary>
        private NodeBase _targetNode;
        private IDriveModulePresetLibraryConnection _sourceLibrary;
        private IExportPresetLibraryPostBuildProvider _postBuildAction;

        private readonly ITemporaryFilesProvider _temporaryFilesProvider;
        /// <summary>
        /// Each CreateExport call yields a new part whose lifetime ends when the returned export is
        /// disposed.
        /// </summary>
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _connectionFactory;
        private readonly ExportFactory<ISecureLiteDatabaseProvider> _dbFactory;

        #endregion Member Fields

        [ImportingConstructor]
        internal ExportFolderPresetLibraryTask(ITemporaryFilesProvider temporaryFilesProvider, ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> connectionFactory, ExportFactory<ISecureLiteDatabaseProvider> dbFactory)
        {
            _temporaryFilesProvider = temporaryFilesProvider;
            _connectionFactory = connectionFactory;
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// A RootFolder is refused with an ArgumentException that carries only the parameter name;
        /// Work always builds its own new root around the clone.
        /// </summary>
        public void Initialize(string title, string initialSummary, Folder folder, IDriveModulePresetLibraryConnection sourceLibrary, IExportPresetLibraryPostBuildProvider postBuildAction)
        {
            //Reject RootFolder
            if (folder is RootFolder)
                throw new ArgumentException(nameof(folder));

            Title = title;
            Summary = initialSummary;
            _targetNode = folder;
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
        /// ProgressChanged, ProgressMessageChanged, Completed and Cancelled are invoked directly
        /// from the worker thread without null checks, so they must be set before Start.
        /// </summary>
        public Action<int> ProgressChanged { get; set; }

        public Action<string> ProgressMessageChanged { get; set; }
        
        public Action Completed { get; set; }
        
        public Action Cancelled { get; set; }
        
        public Action Failed { get; set; }

        /// <summary>
        /// Nothing to release here; the temporary file and the database exports are disposed by the
        /// using blocks in Work.
        /// </summary>
        public void CleanUp()
        {

        }

        #endregion - [ISequentialBackgroundTask Members] -

        #region - [IBackgroundTAsk Members] -

        /// <summary>
        /// Returns at once without exposing the Task, so the outcome reaches the caller only
        /// through Completed or Cancelled, both raised on the thread-pool thread.
        /// </summary>
        public void Start(CancellationToken token)
        {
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

        private void Work(CancellationToken token)
        {
            // Stays Guid.Empty only if neither info branch below runs, which cannot happen once
            // the unknown-type check has passed.
            Guid oldId = Guid.Empty;

            // The using block disposes the temporary file on every exit, including each early
            // Cancelled return.
            using (ITemporaryFile destTmp = _temporaryFilesProvider.Create())
            {
                // The value of the created export is never used; only its lifetime spans the copy
                // and the database work.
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

                    // Every later edit goes to this copy, which is opened from the same path
                    // further down.
                    _sourceLibrary.CopyTo(destTmp.FullName);

                    ProgressChanged(10);
                    ProgressMessageChanged(Resources.CloningFolder);

                    //Verify Cancel
                    if (token.IsCancellationRequested)
                    {
                        Cancelled();
                        return;
                    }

                    //Clone TargetFolder
                    Folder targetFolder = (Folder)((ICloneable)_targetNode).Clone();

                    // The root holds only the clone, so the folder update and the preset id
                    // enumeration below see just the exported subtree. A node that is not
                    // ICloneable throws in the cast above, and Start's catch then reports
                    // Cancelled.
                    RootFolder root = new RootFolder
                    {
                        _subItems = new List<NodeBase>() { targetFolder }
                    };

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
                            // Sets IsUserLibrary and IsMasterLibrary from the copy's collection
                            // names, so those flags may be read only after this call.
                            AscertainLibraryType(dbConn);

                            if (IsLibraryTypeUnknown)
                            {
                                Cancelled();
                                return;
                            }

                            ProgressChanged(40);
                            ProgressMessageChanged(Resources.RemovingSessionInfo);

                            //Remove Session Info / Tables Possibly Use to register UI State & Process state
                            DropCollections(dbConn);

                            ProgressChanged(50);
                            ProgressMessageChanged(Resources.AddingFolder);

                            //Update Temporary Database with Target Folder Structure
                            UpdateFoldersProvider updater = new UpdateFoldersProvider();
                            // Writes the one-folder tree into the copy before presets are purged,
                            // and RemoveUnusedPresets later keeps only the ids found in this same
                            // root.
                            updater.Update(dbConn, root);

                            if (IsUserLibrary)
                            {
                                //Get Info about Library Being Exported
                                var liteUserLibraryInfoLiteDbs = dbConn.GetCollection<UserLibraryInfoLiteDb>(Resources.UserLibraryInfo, BsonAutoId.ObjectId);
                                // Reads the info document with id 1; if it is missing, FindById
                                // returns null, the next line throws, and Start's catch reports
                                // Cancelled.
                                UserLibraryInfoLiteDb userLibraryInfoLiteDb = liteUserLibraryInfoLiteDbs.FindById(1);

                                // The previous id is kept for InsertSourceInfo, which stores it as
                                // SourceLibraryId, while the new Guid gives the exported copy an
                                // identity of its own.
                                oldId = userLibraryInfoLiteDb.RepositoryId;

                                userLibraryInfoLiteDb.RepositoryId = Guid.NewGuid();
                                userLibraryInfoLiteDb.CreatedOn = DateTime.Now;
                                userLibraryInfoLiteDb.MachineName = Environment.MachineName;
                                userLibraryInfoLiteDb.UserName = Environment.UserName;

                                //Apply changes
                                if (!liteUserLibraryInfoLiteDbs.Update(userLibraryInfoLiteDb))
                                {
                                    // Update returns false when no document with that id matched,
                                    // and the export then stops before the post-build step.
                                    Cancelled();
                                    return;
                                }
                            }

                            // Renews a master library the same way and also empties its
                            // publication list; if both flags are set, this branch runs after the
                            // user branch and its id overwrites oldId.
                            if (IsMasterLibrary)
                            {
                                //Get Info about Library Being Constructed
                                var liteMasterLibraryInfoLiteDbs = dbConn.GetCollection<MasterLibraryInfoLiteDb>(Resources.MasterLibraryInfo, BsonAutoId.ObjectId);
                                MasterLibraryInfoLiteDb masterLibraryInfoLiteDb = liteMasterLibraryInfoLiteDbs.FindById(1);

                                //Clear Any Publications Master Library Info Object Contains
                                masterLibraryInfoLiteDb.Publications.Clear();
                                masterLibraryInfoLiteDb.MachineName = Environment.MachineName;
                                masterLibraryInfoLiteDb.UserName = Environment.UserName;
                                oldId = masterLibraryInfoLiteDb.RepositoryId;
                                masterLibraryInfoLiteDb.RepositoryId = Guid.NewGuid();
                                masterLibraryInfoLiteDb.CreatedOn = DateTime.Now;

                                //Apply changes
                                if (!liteMasterLibraryInfoLiteDbs.Update(masterLibraryInfoLiteDb))
                                {
                                    Cancelled();
                                    return;
                                }
                            }

                            ProgressChanged(60);
                            ProgressMessageChanged(Resources.PurgingExport);

                            //Generate Unique Array of Ids (Psk and Vk) of Presets in the folder structure
                            PresetIdsEnumeratorProvider presetIdsEnumerator = new PresetIdsEnumeratorProvider();
                            // Example: if the tree refers to presets 3 and 8 while the copy holds
                            // 3, 5 and 8, then preset 5 and its attachments are deleted next.
                            int[] activeFolderPresetIds = presetIdsEnumerator.GetEnumerator(root).ToArray();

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
                            // The intent lists InstallAsLibraryTarget and then
                            // InsertIntoFolderTarget, and the base class inserts it into the
                            // Intent collection.
                            intention.Targets.Add(new InstallAsLibraryTarget());
                            intention.Targets.Add(new InsertIntoFolderTarget());
                            
                            //Save Changes
                            Insert(dbConn, intention);
                            InsertSourceInfo(dbConn, oldId);

                            ProgressChanged(92);
                            ProgressMessageChanged(Resources.RebuildingExport);

                            // Rebuild runs after every write, and the connection is disposed right
                            // after it so the database is closed before the post-build action
                            // receives the file.
                            dbFactory.Value.Rebuild(dbConn);
                            dbConn.Dispose();

                            // Progress 94 and 95 are reported one after the other, with no work
                            // between them.
                            ProgressChanged(94);
                            ProgressMessageChanged(Resources.RebuildingExport);

                            ProgressChanged(95);
                            ProgressMessageChanged(Resources.FinalizingExport);

                            // Runs while destTmp is still inside its using block, so the action
                            // must finish with the file, or copy it, before it returns.
                            _postBuildAction.Execute(this, destTmp.Info);

                            // Completed is raised only after the post-build action returns; an
                            // exception there ends the task as Cancelled instead.
                            Completed();
                        }
                    }
                }
            }
        }


        #endregion - [IBackgroundTask Members] -
    }
}
