// Stand-in for MahApps.Metro 1.x (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    /// <summary>Searches up and down the element trees.</summary>
    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T (visual parent first, else logical), or null.</summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            for (var parent = GetParentObject(child); parent != null; parent = GetParentObject(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }

        /// <summary>
        /// The first visual descendant of type T whose Name is childName; an empty or null name
        /// takes the first of the type.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            foreach (var child in GetChildObjects(parent, true))
            {
                if (child is T match && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return match;
                var deeper = FindChild<T>(child, childName);
                if (deeper != null) return deeper;
            }
            return null;
        }

        /// <summary>
        /// All descendants of type T, depth first. Visuals are walked through their visual
        /// children; other objects through their logical children unless
        /// forceUsingTheVisualTreeHelper is set, which walks visual children only.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source, bool forceUsingTheVisualTreeHelper = false) where T : DependencyObject
        {
            if (source == null) yield break;
            foreach (var child in GetChildObjects(source, forceUsingTheVisualTreeHelper))
            {
                if (child is T match) yield return match;
                foreach (var descendant in FindChildren<T>(child, forceUsingTheVisualTreeHelper))
                    yield return descendant;
            }
        }

        private static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent, bool visualOnly)
        {
            if (parent is Visual || parent is Visual3D)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++) yield return VisualTreeHelper.GetChild(parent, i);
            }
            else if (!visualOnly && (parent is FrameworkContentElement))
            {
                foreach (var child in LogicalTreeHelper.GetChildren(parent))
                {
                    if (child is DependencyObject d) yield return d;
                }
            }
        }

        private static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            if (child is ContentElement content)
            {
                return ContentOperations.GetParent(content) ?? (content as FrameworkContentElement)?.Parent;
            }
            if (child is Visual || child is Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(child);
                if (parent != null) return parent;
            }
            return LogicalTreeHelper.GetParent(child);
        }
    }

    public static class Extensions
    {
        /// <summary>Queues the action on the object's dispatcher at the given priority.</summary>
        public static void BeginInvoke(this DispatcherObject dispatcherObject, Action invokeAction, DispatcherPriority priority = DispatcherPriority.Background)
        {
            if (dispatcherObject == null) throw new ArgumentNullException(nameof(dispatcherObject));
            if (invokeAction == null) throw new ArgumentNullException(nameof(invokeAction));
            dispatcherObject.Dispatcher.BeginInvoke(priority, invokeAction);
        }
    }
}
