/*
 * Recursive helpers over a folder tree: a pre-order visit of every node and a depth measure.
 */
using System;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>Generic helper class for traversing a folder tree.</summary>
	internal sealed class TreeParser
	{
		public void Traverse(NodeBase node, Action<NodeBase> visitor)
		{
			visitor(node);
			
			if (node is Folder)
			{
				var folder = (Folder) node;
				foreach (var sub in folder.SubItems)
				{
					Traverse(sub, visitor);
				}
			}
		}

		/// <summary>
		/// A non-folder counts 0 and each folder adds 1 for itself plus 1 per level below. Example:
		/// an empty folder gives 1, a folder holding one preset gives 2, and a folder holding one
		/// empty folder gives 3.
		/// </summary>
		public int MaxDepth(NodeBase node)
		{
			if (node is Folder)
			{
				var nodeFolder = (Folder) node;
				int x = 0;
				foreach (var sub in nodeFolder.SubItems)
				{
					x = System.Math.Max(x, 1 + MaxDepth(sub));
				}
				return 1 + x;
			}
			return 0;
		}
	}
}
