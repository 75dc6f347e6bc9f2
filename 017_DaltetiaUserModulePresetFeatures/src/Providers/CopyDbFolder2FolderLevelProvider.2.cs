/*
 * Copies a folder of presets from one discovered library into a target folder of an amendable
 * library, working on a background task. Apply finds the source library by file name and fetches
 * its folder tree from a user or master provider. It then resolves the sub-folder at the requested
 * path and asks a count policy whether to go ahead. AddFolderToFolder then rebuilds the folder
 * structure recursively and copies each preset inside one batch on the target's root. Complete is
 * raised once for every call to Apply, whether or not anything was copied.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Resources;

namespace Daltetia.UserModulePreset.Features.Module.Providers;

/// <summary>
/// NonShared gives each importer its own instance, so event subscriptions are not shared between
/// callers.
/// </summary>
[Export(typeof(CopyDbFolder2FolderLevelProvider)), PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class CopyDbFolder2FolderLevelProvider
{
    private readonly IDiscoveredPresetLibraries _libraries;
    private readonly ExportFactory<ICheckFolderImportCountPolicyProvider> _checkFolderCountPolicy;
    private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderProvider;

    [ImportingConstructor]
    public CopyDbFolder2FolderLevelProvider(IDiscoveredPresetLibraries libraries, ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderProvider, ExportFactory<ICheckFolderImportCountPolicyProvider> checkFolderCountPolicy)
    {
        _checkFolderCountPolicy = checkFolderCountPolicy;
        _libraries = libraries;
        _copyPresetToFolderProvider = copyPresetToFolderProvider;
    }

    public event EventHandler<int>? Progress;

    public event EventHandler<CopyDevicePreset2FolderResult>? CompleteDevice;

    public event EventHandler? Complete;

    public override string ToString() => SourceCodeResources.CopyPreset2FolderLevel;
    /// <summary>
    /// Apply returns before copying finishes, so callers must wait for Complete. If the source
    /// library is not found, Complete is raised at once on the calling thread. Otherwise it is
    /// raised from the task's finally block, even when the copy throws.
    /// </summary>
    public void Apply(FolderCopySource folderCopySource, Folder target)
    {
        var srcDb = _libraries.FindByFileName(folderCopySource.Location);
        if (srcDb is null)
        {
            Complete?.Invoke(this, EventArgs.Empty);
            return;
        }

        Task.Run(() =>
        {
            try
            {
            RootFolder? srcFolder = null;
            // Only user or master providers yield a tree; a provider of any other type leaves
            // srcFolder null, and nothing is copied.
            if (srcDb is IUserDriveModulePresetLibraryProvider userProvider)
                srcFolder = userProvider.FetchFolderTree();
            else if (srcDb is IMasterDriveModulePresetLibraryProvider masterProvider)
                srcFolder = masterProvider.FetchFolderTree();
            if (srcFolder is not null)
            {
                var folderSrc = srcFolder.SubItemAtPath(folderCopySource.Path);
                // A path that resolves to a preset or to nothing copies nothing.
                if (folderSrc is Folder subfolderSrc)
                {
                    var amendableLibrary = ((NodeBase)target).Root.Provider as IDriveModulePresetLibraryAmendable;
                    if (amendableLibrary is not null)
                    {
                        using var countPolicyProvider = _checkFolderCountPolicy.CreateExport();
                        // The policy instance lives only for this check and the copy, and it is
                        // disposed when the block ends.
                        if (countPolicyProvider.Value.Check(subfolderSrc))
                        {
                            ((NodeBase)target).Root.BeginBatch();
                            // EndBatch sits in a finally block so the target root's batch is
                            // always closed, even if a copy throws.
                            try
                            {
                                AddFolderToFolder(subfolderSrc, target, amendableLibrary, folderCopySource.IncludeRoot);
                            }
                            finally
                            {
                                ((NodeBase)target).Root.EndBatch();
                            }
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
    /// When includeRoot is true, a folder named after the source is created in the target, and
    /// recursion always passes true. For example, source A holding folder B and preset p, with
    /// includeRoot false, gives target/p and target/B; with true it gives target/A/p and
    /// target/A/B.
    /// </summary>
    private void AddFolderToFolder(Folder sourceFolder, Folder targetFolder, IDriveModulePresetLibraryAmendable amendableLibrary, bool includeRoot)
    {
        if (includeRoot)
            targetFolder = targetFolder.AddFolder(((NodeBase)sourceFolder).Name, false);
        foreach (var item in sourceFolder.SubItems)
            if (item is Folder subfolder)
                AddFolderToFolder(subfolder, targetFolder, amendableLibrary, true);
            else if (item is DriveModulePresetInfo preset)
            {
                // A fresh copy provider is created for each preset and disposed at the end of that
                // iteration.
                using var copyPresetProvider = _copyPresetToFolderProvider.CreateExport();
                var loadedPreset = copyPresetProvider.Value.LoadPreset(preset.Id, ((NodeBase)sourceFolder).Root.Provider);
                // A preset that fails to load is skipped, and the rest still get copied.
                if (loadedPreset is null)
                    continue;
                copyPresetProvider.Value.CopyPresetToFolder(targetFolder, ((NodeBase)preset).Name, loadedPreset, amendableLibrary, -1);
            }
    }
}
