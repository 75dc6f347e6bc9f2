/*
 * Counts the folders and presets in a folder tree by depth-first recursion and returns the counts
 * together with the folder they were taken from.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IFolderCountsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LibraryItemsCounterProvider : IFolderCountsProvider
    {
        /// <summary>
        /// The start folder counts itself. Example: a folder holding one subfolder and two presets,
        /// with the subfolder holding one preset, gives FolderCount 2 and PresetCount 3. Items of
        /// any other kind are ignored.
        /// </summary>
        public IFolderCountsResult Parse(Folder folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");

            LibraryItemsCountersProviderResult result = new LibraryItemsCountersProviderResult { Folder = folder };

            Parse(result, folder);

            return result;
        }

        private void Parse(LibraryItemsCountersProviderResult result, Folder folder)
        {
            result.FolderCount += 1;

            foreach (NodeBase entity in folder.SubItems)
            {
                if (entity is Folder) Parse(result, (Folder)entity);
                else if (entity is DriveModulePresetInfo) result.PresetCount += 1;
            }
        }

        private sealed class LibraryItemsCountersProviderResult : IFolderCountsResult
        {
            public int FolderCount { get; internal set; }

            public int PresetCount { get; internal set; }

            public Folder Folder { get; internal set; }
        }

    }
}
