/*
 * Walks up from an element to the nearest ancestor of type T, trying the visual parent first and
 * then the logical parent, and recursing until it finds a match or reaches an element with no
 * parent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	public static class DependencyObjectExtensions
	{
		public static T GetParentOfType<T>(this DependencyObject element)
			where T : DependencyObject
		{
			Type type = typeof(T);

			if (element == null)
				return null;

			DependencyObject parent=null;

			// The starting element itself is never tested; only its ancestors are.
			if (element is Visual || element is Visual3D)
			{
				parent = VisualTreeHelper.GetParent(element);
			}

			// Elements that are not visuals, or that have no visual parent, can still reach their
			// logical parent through FrameworkElement.Parent.
			if (parent == null)
			{
				var frameworkElement = element as FrameworkElement;
				if (frameworkElement != null && frameworkElement.Parent != null)
				{
					parent = frameworkElement.Parent;
				}
			}
            if (parent == null) 
                return null;
            // A parent matches if it is exactly T or derives from T.
            return (parent.GetType() == type || parent.GetType().IsSubclassOf(type) ? 
                parent as T : 
                GetParentOfType<T>(parent)); 
		}
	}
}
