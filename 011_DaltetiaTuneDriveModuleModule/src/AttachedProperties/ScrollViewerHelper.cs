/*
 * Exposes attached VerticalOffset and HorizontalOffset properties so a binding or setter can drive
 * a ScrollViewer's scroll position. Each property's change callback forwards the new value to the
 * matching ScrollTo method. Scrolling by the user does not write back to these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.TuneDriveModule.Module.AttachedProperties
{
    public static class ScrollViewerHelper
    {
        /// <summary>
        /// No default is given, so it starts at 0.0. The callback fires only when the value
        /// actually changes, so setting the same offset twice scrolls once.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached(
                                      "VerticalOffset", typeof(double),
                               typeof(ScrollViewerHelper), new FrameworkPropertyMetadata(OnVerticalOffsetChanged));

        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On any element other than a ScrollViewer, the value is stored but nothing scrolls.
            if (d is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }

        /// <summary>
        /// Works like VerticalOffsetProperty: the default is 0.0 and the callback forwards only
        /// real changes.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached(
                                      "HorizontalOffset", typeof(double),
                               typeof(ScrollViewerHelper),
                                new FrameworkPropertyMetadata(OnHorizontalOffsetChanged));

        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
            }
        }
    }
}
