// Stand-in for gong-wpf-dragdrop (not served by NuGet here): helpers of the drag/drop behaviour.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    internal static class VisualTree
    {
        internal static DependencyObject GetParent(DependencyObject d)
        {
            if (d is Visual || d is Visual3D) return VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
            return d is ContentElement c ? ContentOperations.GetParent(c) ?? LogicalTreeHelper.GetParent(d) : null;
        }

        internal static bool IsInside<T>(DependencyObject d, DependencyObject root) where T : DependencyObject
        {
            for (; d != null && d != root; d = GetParent(d))
            {
                if (d is T) return true;
            }
            return false;
        }

        /// <summary>
        /// The item container under source that belongs to root, or to a headered (tree) item
        /// inside it; null over empty space or when root shows no items.
        /// </summary>
        internal static UIElement FindItemContainer(UIElement root, DependencyObject source, out ItemsControl owner)
        {
            for (var d = source; d != null && d != root; d = GetParent(d))
            {
                owner = ItemsControl.ItemsControlFromItemContainer(d);
                if (owner != null && (owner == root || owner is HeaderedItemsControl) && d is UIElement container)
                    return container;
            }
            owner = null;
            return null;
        }

        internal static object ItemOf(ItemsControl owner, UIElement container)
        {
            var item = owner.ItemContainerGenerator.ItemFromContainer(container);
            return item == DependencyProperty.UnsetValue ? null : item;
        }

        internal static bool IsOnScrollBar(DependencyObject source, DependencyObject root) => IsInside<ScrollBar>(source, root);
    }
}
