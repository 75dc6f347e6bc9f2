/*
 * Climbs from an element through visual parents, or logical parents when none exists, until an
 * ancestor of type T or a subtype is found.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel {
    public static class DependencyObjectExtensions {
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject {
            var parentType = typeof(T);
            if (element == null) return null;
            DependencyObject parent = null;
            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so other objects skip
            // it.
            if (element is Visual || element is Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            if (parent == null) {
                if (element is FrameworkElement fe && fe.Parent != null)
                    parent = fe.Parent;
            }
            if (parent == null) return null;
            // Only ancestors are tested, never the starting element.
            if (parent.GetType() == parentType || parent.GetType().IsSubclassOf(parentType))
                return parent as T;
            return parent.GetParentOfType<T>();
        }
    }
}
