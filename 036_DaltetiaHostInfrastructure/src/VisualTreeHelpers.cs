/*
 * Searches a WPF visual tree depth-first for the first descendant of type T, optionally matching
 * its Name; null parent or no match returns null.
 */
using System.Windows; using System.Windows.Media;

namespace Daltetia.Host.Infrastructure
{
	public static class VisualTreeHelpers
	{
		public static T FindChild<T>(DependencyObject parent, string childName = null) where T : System.Windows.DependencyObject
		{
			if(parent == null) return null;
			var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
			for(var i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				var typedChild = child as T;
				// Each child is tested before its own subtree. Children that are not a
				// FrameworkElement never match a given name, but their subtrees are still
				// searched.
				if(typedChild != null && (childName == null || (child as System.Windows.FrameworkElement)?.Name == childName))
				{
					return typedChild;
				}
				var foundChild = FindChild<T>(child, childName);
				if(foundChild != null) return foundChild;
			}
			return null;
		}
	}
}
