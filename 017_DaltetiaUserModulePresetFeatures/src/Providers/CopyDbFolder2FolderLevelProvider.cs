/*
 * Copies a folder from a discovered preset library into a target folder, including its subfolders
 * and presets, as an exported MEF part with a new instance per import. Apply finds the source
 * library by file name and loads its folder tree on a background task. It then checks the target's
 * library can be amended and asks the folder import-count policy to approve the source folder.
 * After that, AddFolderToFolder recurses inside a batch on the target root. Complete is raised in
 * every case: directly when the library is missing, and otherwise from the task's finally block.
 */
using System;
using System.Threading.Tasks;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Resources;
using System.ComponentModel.Composition;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(CopyDbFolder2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CopyDbFolder2FolderLevelProvider {
        private readonly IDiscoveredPresetLibraries _libraries;
        private readonly ExportFactory<ICheckFolderImportCountPolicyProvider> _checkFolderCountPolicy;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderProvider;

        [ImportingConstructor]
        public CopyDbFolder2FolderLevelProvider(IDiscoveredPresetLibraries libraries,
            ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderProvider,
            ExportFactory<ICheckFolderImportCountPolicyProvider> checkFolderCountPolicy) {

            _checkFolderCountPolicy = checkFolderCountPolicy;
            _libraries = libraries;
            _copyPresetToFolderProvider = copyPresetToFolderProvider;
        }

        public event EventHandler<int> Progress;

        public event EventHandler<CopyDevicePreset2FolderResult> CompleteDevice;

        public event EventHandler Complete;

        /// <summary>
        /// The display text for this operation comes from a resource string.
        /// </summary>
        public override string ToString() => SourceCodeResources.CopyPreset2FolderLevel;

        public void Apply(FolderCopySource folderCopySource, Folder target) {
            var srcDb = _libraries.FindByFileName(folderCopySource.Location);
            if (srcDb == null) {
                // An unknown library ends the operation at once, on the caller's thread.
                Complete?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Do the work on a background thread to avoid UI blocking
            Task.Run(() => {
                try {
                RootFolder srcRoot = null;
                // The user-drive interface is tried before the master-drive one; a library that
                // implements neither leaves srcRoot null, and nothing is copied.
                if (srcDb is IUserDriveModulePresetLibraryProvider userIdr) {
                    srcRoot = userIdr.FetchFolderTree();
                }
                else {
                    if (srcDb is IMasterDriveModulePresetLibraryProvider masterIdr) {
                        srcRoot = masterIdr.FetchFolderTree();
                    }
                }
                if (srcRoot != null) {
                    if (srcRoot.SubItemAtPath(folderCopySource.Path) is Folder srcFolder) {
                        if (target.Root.Provider is IDriveModulePresetLibraryAmendable amendableProvider) {
                            // A new policy export is created for this check and disposed after it;
                            // when Check returns false, nothing is copied.
                            using (var exportLifetimeContext = _checkFolderCountPolicy.CreateExport()) {
                                if (exportLifetimeContext.Value.Check(srcFolder)) {
                                    target.Root.BeginBatch();
                                    // EndBatch sits in finally, so the batch on the target root is
                                    // closed even when a copy throws.
                                    try {
                                        AddFolderToFolder(srcFolder, target, amendableProvider, folderCopySource.IncludeRoot);
                                    }
                                    finally {
                                        target.Root.EndBatch();
                                    }
                                }
                            }
                        }
                    }
                }
                }
                finally {
                    // Runs on the background task, so Complete handlers are called off the UI
                    // thread whether or not anything was copied.
                    Complete?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private void AddFolderToFolder(Folder sourceFolder, Folder targetFolder, IDriveModulePresetLibraryAmendable amendableLibrary, bool includeRoot) {
            // When includeRoot is true, a folder with the source's name is created in the target
            // and filled; otherwise, the source's items go straight into the target.
            if (includeRoot)
                targetFolder = targetFolder.AddFolder(sourceFolder.Name, false);

            foreach (var item in sourceFolder.SubItems) {
                switch (item) {
                    case Folder f:
                        // Nested folders always pass true, so the source hierarchy below the first
                        // level is kept.
                        AddFolderToFolder(f, targetFolder, amendableLibrary, true);
                        break;
                    case DriveModulePresetInfo info: {
                        using (var exportLifetimeContext = _copyPresetToFolderProvider.CreateExport()) {
                            // Each preset gets its own provider export, disposed after its copy; a
                            // preset that cannot be loaded is skipped, and the using block still
                            // disposes the export.
                            var sourcePreset = exportLifetimeContext.Value.LoadPreset(info.Id, sourceFolder.Root.Provider);
                            if (sourcePreset == null) continue;
                            exportLifetimeContext.Value.CopyPresetToFolder(targetFolder, info.Name, sourcePreset, amendableLibrary, -1);
                        }
                        break;
                    }
                }
            }
        }
    }
}
