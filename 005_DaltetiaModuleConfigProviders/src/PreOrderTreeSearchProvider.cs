/*
 * Depth-first, pre-order searches over a node tree in which a Folder holds its children in
 * _subItems and a DriveModulePresetInfo is tested with its own predicate. A folder is tested with
 * pred1 before any of its children, and children are visited in _subItems order, so the first
 * match returned is the earliest one in that walk. Any and both FirstOrDefault overloads stop at
 * the first match. Where walks the whole tree through _where, which appends every match to one
 * list passed down the recursion. The class is a MEF export with NonShared creation, so each
 * import gets its own instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(ITreeSearchProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PreOrderTreeSearchProvider : ITreeSearchProvider
    {
        /// <summary>
        /// Returns pred2's answer for a preset node and never looks below it; for a folder, true if
        /// pred1 holds or any descendant matches; false for any other node type. Example: folder A
        /// (pred1 false) holding preset P (pred2 true) gives Any(A) = true through the loop.
        /// </summary>
        public bool Any(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            if (node is DriveModulePresetInfo drivePresetInfo)
            {
                return pred2(drivePresetInfo);
            }
            else if (node is Folder folder)
            {
                if(pred1(folder))
                {
                    return true;
                }

                // Short-circuits on the first child subtree that matches, so later siblings are
                // not visited.
                foreach (var n in folder._subItems)
                {
                    if (Any(n, pred1, pred2))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        //SubItems must be added de procedence otherwise this algorithm
        //will not find items. Since the search returns the first item found even if there are more matching items.
        //Solution: de procedence add subitems.
        public Folder FirstOrDefault(Folder folder, Predicate<Folder> pred1)
        {

            if (pred1(folder))
            {
                return folder;
            }

            // Only Folder children are searched; presets inside a folder are ignored by this
            // overload. ToList takes a snapshot of the children before recursing.
            var subfolders = folder._subItems.OfType<Folder>().ToList();
            foreach (var subfolder in subfolders)
            {
                var result = FirstOrDefault(subfolder, pred1);
                if(result != null)
                {
                    return result;
                }
            }

            return null;
        }
        /// <summary>
        /// Same walk as Any but returns the matching node itself: a preset passing pred2, or a
        /// folder passing pred1 (checked before its children). Returns null when nothing matches or
        /// the node is neither type.
        /// </summary>
        public NodeBase FirstOrDefault(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            if (node is DriveModulePresetInfo drivePresetInfo)
            {
                if (pred2(drivePresetInfo))
                {
                    return drivePresetInfo;
                }
            }

            if (node is Folder folder)
            {
                if (pred1(folder))
                {
                    return folder;
                }

                foreach (var n in folder._subItems)
                {
                    var result = FirstOrDefault(n, pred1, pred2);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Unlike FirstOrDefault, this keeps descending after a folder matches. A matching folder
        /// is therefore added before its matching descendants, and the list ends up in pre-order.
        /// </summary>
        private void _where(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2, List<NodeBase> result)
        {
            if (node is DriveModulePresetInfo drivePresetInfo)
            {
                if (pred2(drivePresetInfo))
                {
                    result.Add(drivePresetInfo);
                }
            }

            if (node is Folder folder)
            {
                if (pred1(folder))
                {
                    result.Add(folder);
                }

                foreach (var n in folder._subItems)
                {
                    _where(n, pred1, pred2, result);
                }
            }
        }
        /// <summary>
        /// The result is built eagerly into a list before returning, not produced lazily. It is
        /// empty when nothing matches.
        /// </summary>
        public IEnumerable<NodeBase> Where(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            var result = new List<NodeBase>();
            _where(node, pred1, pred2, result);
            return result;
        }
    }
}
