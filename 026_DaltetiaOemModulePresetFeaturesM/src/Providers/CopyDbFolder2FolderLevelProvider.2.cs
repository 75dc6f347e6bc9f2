/*
 * Copies a folder of presets from one discovered library into a folder of another library, keeping
 * the nested folder structure. Apply resolves the source library from the copy source's file
 * location. It stops early, raising Complete, when no library is found or when both libraries are
 * master libraries with different OemIds. Otherwise a background task fetches the source folder
 * tree and checks the folder count policy. Inside one batch on the target root, it adds the
 * sub-folders and presets recursively. Complete is raised in every case: synchronously on the
 * early exits, and on the task's thread after copying.
 */
using System;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Providers

{
    [Export(typeof(CopyDbFolder2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CopyDbFolder2FolderLevelProvider
    {
        /// <summary>
        /// A new policy export is created for each copy and disposed when that copy ends.
        /// </summary>
        private readonly ExportFactory<ICheckFolderImportCountPolicyProvider> _checkFolderCountPolicy;
        /// <summary>
        /// A fresh copy provider is created for each preset and disposed after that preset is
        /// copied.
        /// </summary>
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderProvider;

        private readonly IDiscoveredPresetLibraries _discoveredLibraries;

        [ImportingConstructor]
        public CopyDbFolder2FolderLevelProvider(IDiscoveredPresetLibraries discoveredLibraries,
                                                ExportFactory<CopyPresetToFolderDropProvider>
                                                    copyPresetToFolderProvider,
                                                ExportFactory<ICheckFolderImportCountPolicyProvider>
                                                    checkFolderCountPolicy)
        {
            _checkFolderCountPolicy = checkFolderCountPolicy;
            _discoveredLibraries = discoveredLibraries;
            _copyPresetToFolderProvider = copyPresetToFolderProvider;
        }

        /// <summary>
        /// Raised exactly once per Apply call, whether the copy ran, was skipped or threw inside
        /// the task.
        /// </summary>
        public event EventHandler Complete;

        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        public void Apply(FolderCopySource folderCopySource, Folder target)
        {
            var srcDb = _discoveredLibraries.FindByFileName(folderCopySource.Location);
            if (srcDb == null)
            {
                Complete?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Copying within one library, or between libraries of the same OEM, is allowed. Only
            // two different master libraries whose OemIds differ are refused.
            if (srcDb != target.Root.Provider &&
                srcDb is IMasterDriveModulePresetLibraryProvider provider1 &&
                target.Root.Provider is IMasterDriveModulePresetLibraryProvider provider2 &&
                provider1.OemId != provider2.OemId)
            {
                Complete?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Apply returns before the copy finishes, so callers must wait for Complete rather
            // than for the method to return.
            System.Threading.Tasks.Task.Run(() =>
            {
              try
              {
                RootFolder rootFolder = null;
                // Only user and master libraries can supply a folder tree. Any other provider
                // leaves rootFolder null, so nothing is copied.
                if (srcDb is IUserDriveModulePresetLibraryProvider userDb1)
                    rootFolder = userDb1.FetchFolderTree();
                else if (srcDb is IMasterDriveModulePresetLibraryProvider masterDb1)
                    rootFolder = masterDb1.FetchFolderTree();

                // A path that does not resolve, or resolves to a preset instead of a folder,
                // yields null and skips the copy.
                var sourceFolder = rootFolder?.SubItemAtPath(folderCopySource.Path) as Folder;

                if (sourceFolder != null && target.Root.Provider is IDriveModulePresetLibraryAmendable amendableLibrary1)
                {
                    using (var security = _checkFolderCountPolicy.CreateExport())
                    {
                        // When the policy check fails, nothing is copied and Complete is still
                        // raised from the finally block.
                        if (security.Value.Check(sourceFolder))
                        {
                            // BeginBatch and EndBatch wrap the whole recursive copy. The finally
                            // block closes the batch even when adding a folder or preset throws.
                            target.Root.BeginBatch();
                            try
                            {
                                AddFolderToFolder(sourceFolder, target,
                                                  amendableLibrary1, folderCopySource.IncludeRoot);
                            }
                            finally
                            {
                                target.Root.EndBatch();
                            }
                        }
                    }
                }


              }
              finally
              {
                Complete?.Invoke(this, EventArgs.Empty);
              }
            });
        }

        /// <summary>
        /// Example: source folder A holds preset p and sub-folder B. With includeRoot false, p and
        /// B go straight into the target. With includeRoot true, they end up under a new target/A.
        /// </summary>
        private void AddFolderToFolder(Folder sourceFolder, Folder targetFolder, IDriveModulePresetLibraryAmendable amendableLibrary, bool includeRoot)
        {
            if (includeRoot)
                targetFolder = targetFolder.AddFolder(sourceFolder.Name, false);
            foreach (var item in sourceFolder.SubItems)
            {
                if (item is Folder folder)
                {
                    // Nested folders always pass true, so each sub-folder is recreated under the
                    // current target folder.
                    AddFolderToFolder(folder, targetFolder, amendableLibrary, true);
                }
                else if (item is DriveModulePresetInfo driveModulePresetLibrariesLibrary)
                {
                    using (var copyPresetToFolderProvider = _copyPresetToFolderProvider.CreateExport())
                    {
                        var driveModuleLibraryPreset = copyPresetToFolderProvider.Value.LoadPreset(driveModulePresetLibrariesLibrary.Id, sourceFolder.Root.Provider);
                        // A preset that cannot be loaded from the source library is skipped, and
                        // the rest are still copied.
                        if (driveModuleLibraryPreset == null)
                            continue;
                        copyPresetToFolderProvider.Value.CopyPresetToFolder(targetFolder, driveModulePresetLibrariesLibrary.Name,
                                                                            driveModuleLibraryPreset, amendableLibrary);
                    }
                }
            }
        }
    }
}
