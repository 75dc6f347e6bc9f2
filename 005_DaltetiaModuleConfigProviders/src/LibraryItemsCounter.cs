/*
 * Counts the folders and drive module presets in a library tree by walking it depth-first from a
 * root folder, and returns both totals together.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
    public class LibraryItemsCounter
    {
        /// <summary>
        /// The root itself is not counted; Item1 holds the folder total and Item2 the preset total.
        /// </summary>
        public static Tuple<int, int> CountFoldersAndPresets(Folder root)
        {
            int folders = 0;
            int presets = 0;

            foreach (NodeBase node in root.SubItems)
            {
                var subFolder = node as Folder;
                if (subFolder != null)
                {
                    folders++;

                    // Recursion adds each nested level, so a root with one subfolder holding two
                    // presets yields (1, 2).
                    Tuple<int, int> subCounts = CountFoldersAndPresets(subFolder);
                    folders += subCounts.Item1;
                    presets += subCounts.Item2;
                }
                else if (node is DriveModulePresetInfo)
                {
                    // Nodes that are neither folders nor presets are skipped.
                    presets++;
                }
            }

            return Tuple.Create(folders, presets);
        }
    }
}
