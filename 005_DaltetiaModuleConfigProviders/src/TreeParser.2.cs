/*
 * Walks a tree of NodeBase items in which only Folder nodes have children. Traverse calls the
 * visitor depth-first in pre-order, on each parent before its sub items.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class TreeParser
    {
        public void Traverse(NodeBase node, Action<NodeBase> visitor)
        {
            visitor(node);
            if (node is Folder)
            {
                Folder f = (Folder) node;
                IReadOnlyList<NodeBase> subItems = f.SubItems;
                foreach (NodeBase subNode in subItems)
                {
                    Traverse(subNode, visitor);
                }
            }
        }

        public int MaxDepth(NodeBase node)
        {
            if (node is Folder)
            {
                Folder f = (Folder) node;
                int res = 0;
                foreach (NodeBase match in f.SubItems)
                {
                    // Each folder adds 1 for itself and 1 per step down. A non-folder gives 0, an
                    // empty folder 1, a folder holding a preset 2, and a folder holding an empty
                    // folder 3.
                    res = Math.Max(res, 1 + MaxDepth(match));
                }

                return 1 + res;
            }

            return 0;
        }
    }
}
