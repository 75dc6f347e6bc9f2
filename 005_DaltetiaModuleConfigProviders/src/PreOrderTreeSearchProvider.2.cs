/*
 * Searches a folder-and-preset tree in pre-order, testing each node before its children, which are
 * visited in their stored order. Folders are tested with the first predicate and presets with the
 * second; presets are leaves. Any and both FirstOrDefault overloads stop at the first match, while
 * Where collects every match through the recursive _where helper.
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
         /// A preset is answered by pred2 alone. A folder matches if pred1 accepts it or if any
         /// node below it matches.
         /// </summary>
         public bool  Any(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            var asPreset = node as DriveModulePresetInfo;
            if(asPreset != null)
            {
                return pred2(asPreset);
            }
            var asFolder = node as Folder;
            if(asFolder != null)
            {
                if(pred1(asFolder))
                {
                    return true;
                }
                foreach(var item in asFolder._subItems)
                {
                    if(Any(item, pred1,pred2))
                    {
                        return true;                        
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks folders only, skipping presets, and returns the first folder in pre-order that
        /// pred1 accepts, or null if none does.
        /// </summary>
        public Folder FirstOrDefault(Folder folder, System.Predicate<Folder> pred1)
        {
            if(pred1(folder))
            {
                return folder;
            }
            var dirs = folder._subItems.OfType<Folder>().ToList();
            foreach(var item in dirs)
            {
                var val = FirstOrDefault(item, pred1);
                if(val != null)
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary>
        /// A preset that fails pred2 is not a folder either, so it falls through to null.
        /// </summary>
        public NodeBase FirstOrDefault(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            var asPreset = node as DriveModulePresetInfo;
            if (asPreset != null)
            {
                if (pred2(asPreset))
                    return asPreset;
            }
            var asFolder = node as Folder;
            if (asFolder != null)
            {
                if (pred1(asFolder))
                    return asFolder;
                foreach (var item in asFolder._subItems)
                {
                    var val = FirstOrDefault(item, pred1, pred2);
                    if (val != null)
                        return val;
                }
            }
            return null;            
        }


        /// <summary>
        /// Appends matches to the shared list as they are visited, so a parent comes before its
        /// children. With both predicates always true, a root holding folder A, which holds preset
        /// p, yields root, A, p.
        /// </summary>
        private void _where(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2, List<NodeBase> result)
        {
            var asPreset = node as DriveModulePresetInfo;
            if (asPreset != null)
            {
                if (pred2(asPreset))
                    result.Add(asPreset);
            }
            var asFolder = node as Folder;
            if (asFolder != null)
            {
                if (pred1(asFolder))
                {
                    result.Add(asFolder);
                }
                foreach (var item in asFolder._subItems)
                {
                     _where(item, pred1, pred2, result);                    
                }
            }
        }
        public IEnumerable<NodeBase> Where(NodeBase node, Predicate<Folder> pred1, Predicate<DriveModulePresetInfo> pred2)
        {
            var ret = new List<NodeBase>();
            _where(node, pred1, pred2, ret);
            return ret;
        }
    }
}
