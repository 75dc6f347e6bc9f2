/*
 * Walks a tree of NodeBase items depth-first, visiting each node before its children, and reports
 * presets, folders or both through callbacks. Folders are descended through their _subItems in
 * stored order. A node that is neither a preset nor a folder is skipped along with anything
 * beneath it. The class is a non-shared MEF export.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(ITreeTraversalProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PreOrderTreeTraversalProvider : ITreeTraversalProvider
    {
        public void ParsePresets(NodeBase node, Action<DriveModulePresetInfo> found)
        {
            var entity = node as DriveModulePresetInfo;
            if (entity != null)
            {
                found(entity);
            }
            else
            {
                var folder = node as Folder;
                if (folder != null)
                {
                    foreach (var nextItem in folder._subItems)
                    {
                        this.ParsePresets(nextItem, found);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at any node that is not a folder, so only folders reachable through folders are
        /// reported and presets are never visited.
        /// </summary>
        public void ParseFolders(NodeBase node, Action<Folder> found)
        {
            var entity = node as Folder;
            if (entity != null)
            {
                found(entity);

                foreach (var nextItem in entity._subItems)
                {
                    this.ParseFolders(nextItem, found);
                }
            }
        }

        /// <summary>
        /// A folder is reported before anything inside it, so folderFound for a parent runs before
        /// any callback for its contents.
        /// </summary>
        public void Parse(NodeBase node, Action<DriveModulePresetInfo> presetFound, Action<Folder> folderFound)
        {
            var entity = node as DriveModulePresetInfo;
            if (entity != null)
            {
                presetFound(entity);
            }
            else
            {
                var folder = node as Folder;
                if (folder != null)
                {
                    folderFound(folder);

                    foreach (var nextItem in folder._subItems)
                    {
                        this.Parse(nextItem, presetFound, folderFound);
                    }
                }
            }
        }
    }
}
