using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// traverses a tree executing actions when specific node types are discovered
    /// </summary>
    public interface ITreeTraversalProvider
    {
        /// <summary>
        /// walks generic node populating corresponding delegate for specific types
        /// </summary>
        /// <param name="node"></param>
        /// <param name="presetFound"></param>
        /// <param name="folderFound"></param>
        void Parse(NodeBase node,Action<DriveModulePresetInfo> presetFound, Action<Folder> folderFound);
        /// <summary>
        /// walks generic node populating corresponding delegate for folders
        /// </summary>
        /// <param name="node"></param>
        /// <param name="found"></param>
        void ParseFolders(NodeBase node, Action<Folder> found);
        /// <summary>
        /// walks generic node exectuing action for file and nodedma file representations of presets
        /// </summary>
        /// <param name="node"></param>
        /// <param name="found"></param>
        void ParsePresets(NodeBase node, Action<DriveModulePresetInfo> found);
    }
}
