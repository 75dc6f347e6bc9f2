using System.Windows;
using System.Windows.Controls;

namespace Daltetia.TuneDriveModule.Module.AttachedProperties
{
    // the ScrollViewer has a method ScrollToVerticalOffset,
    // but does not allow binding to this method, because it is not a dependency property.
    // ScrollViewerHelper can be bound to this method.
    public static class ScrollViewerHelper
    {
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached(
                "VerticalOffset", typeof(double), typeof(ScrollViewerHelper), new FrameworkPropertyMetadata(OnVerticalOffsetChanged));

        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        /// <summary>
        /// Only ScrollViewer targets react. On any other element the value is stored and has no
        /// effect.
        /// </summary>
        static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer)
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }


        // using a DependencyProperty as the backing store for HorizontalOffset.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(ScrollViewerHelper), new FrameworkPropertyMetadata(OnHorizontalOffsetChanged));

        public static double GetHorizontalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        /// <summary>
        /// This pushes the value into the viewer only. A user scroll does not update the attached
        /// property.
        /// </summary>
        static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer)
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
        }
    }
}
