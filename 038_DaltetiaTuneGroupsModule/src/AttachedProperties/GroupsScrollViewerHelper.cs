/*
 * Registers two attached double properties that turn a set or bound value into a scroll command on
 * a ScrollViewer, so scroll position can be driven from binding. ScrollViewer's own VerticalOffset
 * and HorizontalOffset are read-only, so they cannot be bound this way. Each change callback casts
 * the target and forwards the new value to the matching ScrollTo call.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Tune.Groups.Module.AttachedProperties {

  public static class GroupsScrollViewerHelper {
    /// <summary>
    /// The default is 0.0, and the callback runs only when the value changes, so setting the same
    /// offset again after the user has scrolled away does not scroll back.
    /// </summary>
    public static readonly DependencyProperty VerticalOffsetProperty =
      DependencyProperty.RegisterAttached("VerticalOffset",
                                          typeof(double),
                                          typeof(GroupsScrollViewerHelper),
                                          new FrameworkPropertyMetadata(OnVerticalOffsetChanged));

    public static double GetVerticalOffset(DependencyObject obj) {
      return (double) obj.GetValue(VerticalOffsetProperty);
    }

    public static void SetVerticalOffset(DependencyObject obj, double value) {
      obj.SetValue(VerticalOffsetProperty, value);
    }

    private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var scrollViewer = d as ScrollViewer;
      // On any element other than a ScrollViewer, the value is stored but has no effect.
      scrollViewer?.ScrollToVerticalOffset((double) e.NewValue);
    }

    public static readonly DependencyProperty HorizontalOffsetProperty =
      DependencyProperty.RegisterAttached("HorizontalOffset",
                                          typeof(double),
                                          typeof(GroupsScrollViewerHelper),
                                          new FrameworkPropertyMetadata(OnHorizontalOffsetChanged));

    public static double GetHorizontalOffset(DependencyObject obj) {
      return (double) obj.GetValue(HorizontalOffsetProperty);
    }

    public static void SetHorizontalOffset(DependencyObject obj, double value) {
      obj.SetValue(HorizontalOffsetProperty, value);
    }

    private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var scrollViewer = d as ScrollViewer;
      scrollViewer?.ScrollToHorizontalOffset((double) e.NewValue);
    }
  }
}
