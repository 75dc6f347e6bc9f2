/*
 * Walks a tree of folders and preset-info nodes depth first, reporting each node to a callback
 * before it visits anything below it.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(ITreeTraversalProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class PreOrderTreeTraversalProvider
        : ITreeTraversalProvider
    {
        public void ParsePresets(NodeBase node, Action<DriveModulePresetInfo> found)
        {
            var preset = node as DriveModulePresetInfo;
            // A preset node is treated as a leaf: it is reported and nothing below it is visited.
            if (preset != null) { found(preset); return; }

            var folder = node as Folder;
            // Nodes that are neither presets nor folders, including null, are skipped without a
            // callback.
            if (folder != null)
            {
                foreach (var subitem in folder._subItems)
                {
                    ParsePresets(subitem, found);
                }
            }
        }

        /// <summary>
        /// Only folders are reported, parents before their children; recursion goes only through
        /// folders, so presets are never passed to the callback.
        /// </summary>
        public void ParseFolders(NodeBase node, Action<Folder> found)
        {
            var folder = node as Folder;
            if (folder != null)
            {
                found(folder);

                foreach (var subitem in folder._subItems)
                {
                    ParseFolders(subitem, found);
                }
            }
        }
        

        public void Parse(NodeBase node, Action<DriveModulePresetInfo> presetFound, Action<Folder> folderFound)
        {
            var preset = node as DriveModulePresetInfo;
            if (preset != null) { presetFound(preset); return; }

            var folder = node as Folder;
            if (folder != null)
            {
                // A folder is reported before its contents, and the contents are visited in
                // _subItems order; recursion depth equals tree depth.
                folderFound(folder);
                foreach (var subitem in folder._subItems)
                {
                    Parse(subitem, presetFound, folderFound);
                }
            }
        }
    }
}
