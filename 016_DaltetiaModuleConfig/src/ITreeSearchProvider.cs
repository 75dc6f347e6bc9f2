using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// provides searching of a generic node found in files, presets and folders structures
    /// </summary>
    public interface ITreeSearchProvider
    {
        /// <summary>
        /// test if any node in a subtree meets a certain criteria for folder and nodepreset type
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pred1"></param>
        /// <param name="pred2"></param>
        /// <returns></returns>
        Boolean Any(NodeBase node,Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2);
        /// <summary>
        /// finds the first folder in a generic subtree
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="pred1"></param>
        /// <returns></returns>
        Folder FirstOrDefault(Folder folder, Predicate<Folder> pred1);
        /// <summary>
        /// finds the first object found in a generic subtree
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pred1"></param>
        /// <param name="pred2"></param>
        /// <returns></returns>
        NodeBase FirstOrDefault(NodeBase node,Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2);

        /// <summary>
        /// filters generic node by subtype criteria
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pred1"></param>
        /// <param name="pred2"></param>
        /// <returns></returns>
        IEnumerable<NodeBase> Where(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2);
    }
}
