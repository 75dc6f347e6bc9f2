using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// Walks a folder tree up through the parents or down through the subfolders. The start folder
    /// is always tested too.
    /// </summary>
    public sealed class FolderTraverser
    {
        /// <summary>
        /// The first folder, from folder up to the top of the tree, that matches; null if none does
        /// or folder is null.
        /// </summary>
        public Folder FirstOrDefaultAntecedent(Folder folder, Predicate<Folder> predicate)
        {
            for (var current = folder; current != null; current = current.Parent)
            {
                if (predicate(current))
                    return current;
            }

            return null;
        }

        /// <summary>
        /// Every folder of the subtree under folder that matches, in pre-order.
        /// </summary>
        public IEnumerable<Folder> Where(Folder folder, Predicate<Folder> predicate)
        {
            var found = new List<Folder>();
            _where(folder, predicate, found);
            return found;
        }

        internal void _where(Folder folder, Predicate<Folder> predicate, ICollection<Folder> found)
        {
            if (predicate(folder))
                found.Add(folder);

            foreach (var subFolder in folder.SubItems.OfType<Folder>())
                _where(subFolder, predicate, found);
        }
    }
}
