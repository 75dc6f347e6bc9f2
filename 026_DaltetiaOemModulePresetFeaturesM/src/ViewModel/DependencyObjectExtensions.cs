/*
 * Walks up from an element to the nearest ancestor that is of type T or derives from it. It
 * returns null when the element is null or when the top of the tree is reached without a match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    public static class DependencyObjectExtensions
    {
        public static T GetParentOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            Type type = typeof(T);

            if (element == null)
            {
                return null;
            }

            // Only Visual and Visual3D elements have a visual parent. Anything else starts with
            // null here and goes to the logical tree.
            DependencyObject parent = (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                ? VisualTreeHelper.GetParent(element)
                : null;

            // Content elements have no visual parent, so the logical parent is used for them too.
            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                return null;
            }

            // The element passed in is never tested itself; the search always starts at its
            // parent.
            if (parent.GetType() == type || parent.GetType().IsSubclassOf(type))
            {
                return parent as T;
            }

            // Recursion depth equals the number of ancestors walked before a match or the root.
            return parent.GetParentOfType<T>();
        }
    }

}
