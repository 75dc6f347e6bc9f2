/*
 * Decides whether a folder import may go ahead. It counts the folders and presets in the imported
 * tree. When either count exceeds the threshold, it shows a yes/no dialog and blocks until the
 * user answers. Smaller imports pass without a prompt.
 */
using System;
using System.ComponentModel.Composition;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(ICheckFolderImportCountPolicyProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CheckFolderImportCountPolicyProvider: ICheckFolderImportCountPolicyProvider
    {
        /// <summary>
        /// The prompt fires only when a count is strictly greater than this, so 5 folders and 5
        /// presets still pass silently.
        /// </summary>
        private const int COUNT_THRESHOLD = 5;
        private readonly DialogProvider _dialogProvider;

        [ImportingConstructor]
        public CheckFolderImportCountPolicyProvider(DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
        }

        public bool Check(Folder folder)
        {
            var folderAndFileCount = CountFilesAndFolders(folder);
            if (folderAndFileCount.Item1 > COUNT_THRESHOLD ||
                folderAndFileCount.Item2 > COUNT_THRESHOLD)
            {
                // The dialog is raised through SafeGuiInvoker, and the calling thread waits on the
                // resulting task; only an affirmative answer returns true.
                var task = SafeGuiInvoker.Invoke(() =>  _dialogProvider.ShowMessageAsync(
                    $"Import contains {folderAndFileCount.Item1} folder with {folderAndFileCount.Item2} presets. Proceed?", MessageDialogStyle.AffirmativeAndNegative), true);
                task.Wait();
                return task.Result == MessageDialogResult.Affirmative;
            }
            return true;
        }



        /// <summary>
        /// Returns (folders, presets) for the tree and counts the given folder itself as 1. For
        /// example, a root holding one subfolder with 6 presets gives (2, 6) and triggers the
        /// prompt. Items that are neither folders nor presets are not counted.
        /// </summary>
        private Tuple<int,int> CountFilesAndFolders(Folder sourceFolder)
        {
            int folderCount = 1;
            int fileCount = 0;
            foreach (var node in sourceFolder.SubItems)
            {
                Folder subFolder = node as Folder;
                if (subFolder != null)
                {
                    var result = CountFilesAndFolders(subFolder);
                    folderCount += result.Item1;
                    fileCount += result.Item2;

                }
                else
                {
                    DriveModulePresetInfo presetInfo = node as DriveModulePresetInfo;
                    if(presetInfo!=null)
                    {
                        fileCount++;
                    }
                }
            }

            return Tuple.Create(folderCount, fileCount);
        }
    
    }
}
