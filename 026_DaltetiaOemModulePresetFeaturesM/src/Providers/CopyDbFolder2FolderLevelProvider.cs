/*
 * Copies a folder from one discovered preset library into a target folder, either as a new child
 * folder or by merging its contents. Apply resolves the source library from the copy source's
 * location, rejects a copy between two different master libraries with different OEM ids, then
 * does the tree fetch, lookup, count check and recursive copy on a thread-pool task. Every exit
 * path, including an exception inside the task, raises Complete once, so callers can rely on that
 * event to finish the operation.
 */
namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;

    using Daltetia.Host.Infrastructure.Serializeable;
    using Daltetia.ModuleConfig;

    /// <summary>The copy db 2 folder level provider.</summary>
    [Export(typeof(CopyDbFolder2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CopyDbFolder2FolderLevelProvider
    {
        /// <summary>The check count policy.</summary>
        private readonly ExportFactory<ICheckFolderImportCountPolicyProvider> _checkFolderCountPolicy;

        /// <summary>The copy preset to folder provider.</summary>
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderProvider;

        /// <summary>The discovered libraries.</summary>
        private readonly IDiscoveredPresetLibraries _discoveredLibraries;

        /// <summary>Initializes a new instance of the <see cref="CopyDbFolder2FolderLevelProvider" /> class.</summary>
        /// <param name="discoveredLibraries">The discovered libraries.</param>
        /// <param name="copyPresetToFolderProvider">The copy preset to folder provider.</param>
        /// <param name="checkFolderCountPolicy">The check folder count policy.</param>
        [ImportingConstructor]
        public CopyDbFolder2FolderLevelProvider(IDiscoveredPresetLibraries discoveredLibraries, ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderProvider, ExportFactory<ICheckFolderImportCountPolicyProvider> checkFolderCountPolicy)
        {
            // Factories are stored rather than instances so that each copy operation gets a fresh
            // NonShared policy and copy provider that can be disposed after use.
            this._checkFolderCountPolicy = checkFolderCountPolicy;
            this._discoveredLibraries = discoveredLibraries;
            this._copyPresetToFolderProvider = copyPresetToFolderProvider;
        }

        /// <summary>A folder has been copied to another folder.</summary>
        public event EventHandler Complete;

        /// <summary>The provider title.</summary>
        /// <returns>The <see cref="string" />.</returns>
        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        /// <summary>
        ///     The apply.
        /// </summary>
        /// <param name="folderCopySource">The folder copy source.</param>
        /// <param name="target">Target folder.</param>
        public void Apply(FolderCopySource folderCopySource, Folder target)
        {
            // The source library is found by the file location of the copy source; null means no
            // discovered library matches it.
            IDriveModulePresetLibraryConnection srcDb = this._discoveredLibraries.FindByFileName(folderCopySource.Location);

            // An unknown source ends the operation at once, and Complete is raised synchronously
            // on the caller's thread.
            if (srcDb == null)
            {
                this.Complete?.Invoke(this, EventArgs.Empty);

                return;
            }

            // The copy is refused only when source and target are different connections, both are
            // master libraries and their OEM ids differ; any other combination, such as a user
            // library source, proceeds.
            if (srcDb != target.Root.Provider && srcDb is IMasterDriveModulePresetLibraryProvider master && target.Root.Provider is IMasterDriveModulePresetLibraryProvider provider && master.OemId != provider.OemId)
            {
                this.Complete?.Invoke(this, EventArgs.Empty);

                return;
            }

            // From here on the work runs on the thread pool, so Complete is raised on a background
            // thread rather than the caller's.
            Task.Run(
                () =>
                    {
                        RootFolder root = null;

                        // Only user and master providers can supply a folder tree; any other
                        // connection type leaves root null and ends the copy.
                        if (srcDb is IUserDriveModulePresetLibraryProvider userProvider)
                        {
                            root = userProvider.FetchFolderTree();
                        }
                        else if (srcDb is IMasterDriveModulePresetLibraryProvider masterProvider)
                        {
                            root = masterProvider.FetchFolderTree();
                        }

                        if (root == null)
                        {
                            this.Complete?.Invoke(this, EventArgs.Empty);

                            return;
                        }

                        // The source path is resolved inside the fetched tree; if it names a
                        // preset or nothing, the cast yields null.
                        Folder folder = root.SubItemAtPath(folderCopySource.Path) as Folder;

                        if (folder == null)
                        {
                            this.Complete?.Invoke(this, EventArgs.Empty);

                            return;
                        }

                        // The target library must accept inserts; otherwise nothing is copied.
                        if (!(target.Root.Provider is IDriveModulePresetLibraryAmendable amendableLibrary))
                        {
                            this.Complete?.Invoke(this, EventArgs.Empty);

                            return;
                        }

                        // When the count policy's Check returns false nothing is copied, but
                        // Complete is still raised below.
                        using (ExportLifetimeContext<ICheckFolderImportCountPolicyProvider> validity = this._checkFolderCountPolicy.CreateExport())
                        {
                            if (validity.Value.Check(folder))
                            {
                                // The batch is closed in a finally block so the target root leaves
                                // batch mode even if a nested copy throws.
                                target.Root.BeginBatch();

                                try
                                {
                                    this.AddFolderToFolder(folder, target, amendableLibrary, folderCopySource.IncludeRoot);
                                }
                                finally
                                {
                                    target.Root.EndBatch();
                                }
                            }
                        }

                        this.Complete?.Invoke(this, EventArgs.Empty);
                    }).ContinueWith(
                t =>
                    {
                        // An exception inside the task skips the Complete call at its end, so this
                        // continuation raises it instead; a task that finished normally has no
                        // exception and is left alone.
                        if (t.Exception != null)
                        {
                            this.Complete?.Invoke(this, EventArgs.Empty);
                        }
                    });
        }

        /// <summary>The add folder to folder.</summary>
        /// <param name="sourceFolder">Source folder.</param>
        /// <param name="targetFolder">Target folder.</param>
        /// <param name="amendableLibrary">Amendable library.</param>
        /// <param name="includeRoot">Include the folder as a child of the target if true else copy the folder content into the target.</param>
        private void AddFolderToFolder(Folder sourceFolder, Folder targetFolder, IDriveModulePresetLibraryAmendable amendableLibrary, bool includeRoot)
        {
            // Nested folders are always copied with includeRoot true, so only the top-level call
            // can merge contents directly into the target; for example copying folder A with
            // subfolder B and includeRoot false puts B straight into the target.
            if (includeRoot)
            {
                targetFolder = targetFolder.AddFolder(sourceFolder.Name, false);
            }

            foreach (NodeBase subItem in sourceFolder.SubItems)
            {
                if (subItem is Folder folder)
                {
                    this.AddFolderToFolder(folder, targetFolder, amendableLibrary, true);

                    continue;
                }

                if (!(subItem is DriveModulePresetInfo drivePreset))
                {
                    continue;
                }

                // A new copy provider is created and disposed for each preset.
                using (ExportLifetimeContext<CopyPresetToFolderDropProvider> copyPresetToFolderProvider = this._copyPresetToFolderProvider.CreateExport())
                {
                    IDriveModuleLibraryPreset preset = copyPresetToFolderProvider.Value.LoadPreset(drivePreset.Id, sourceFolder.Root.Provider);

                    // A preset that cannot be loaded is skipped without stopping the rest of the
                    // copy.
                    if (preset == null)
                    {
                        continue;
                    }

                    copyPresetToFolderProvider.Value.CopyPresetToFolder(targetFolder, drivePreset.Name, preset, amendableLibrary);
                }
            }
        }
    }
}
