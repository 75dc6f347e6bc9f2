/*
 * Searches a WPF visual tree depth first for the first descendant of type T, optionally requiring
 * a matching element Name.
 */
using System.Windows;
using System.Windows.Media;

namespace Daltetia.Host.Infrastructure
{
    public static class VisualTreeHelpers
    {
        public static T FindChild<T>(DependencyObject parent, string childName = null)
           where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null) return null;

            // Each child is tested before its own subtree is searched, so a nearer match under an
            // earlier child wins over anything under later children. The parent itself is never
            // returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var typedChild = child as T;
                // With childName given, only a FrameworkElement can match, because the
                // null-conditional yields null for other types. With childName null, any T
                // matches.
                if (typedChild != null && (childName == null || (child as FrameworkElement)?.Name == childName)) return typedChild;

                // Go deeper
                var grandChild = FindChild<T>(child, childName);
                if (grandChild != null) return grandChild;
            }

            return null;
        }
    }
}
