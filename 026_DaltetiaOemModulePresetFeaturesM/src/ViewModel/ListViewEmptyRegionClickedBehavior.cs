using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// A Behavior for ListView that allows to do some operations when empty region of the ListView clicked
    /// </summary>
    internal sealed class ListViewEmptyRegionClickedBehavior : Behavior<ListView>
    {
        /// <summary>
        /// ClickedCommand Dependency Property 
        /// </summary>
        public static readonly DependencyProperty ClickedCommandProperty =
            DependencyProperty.Register("ClickedCommand", typeof(ICommand), typeof(ListViewEmptyRegionClickedBehavior),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets ClickedCommand property.
        /// </summary>
        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }


        /// <summary>
        /// Attaches methods to PreviewMouseLeftButtonDown/PreviewMouseRightButtonDown events
        /// </summary>        
        protected override void OnAttached()
        {
            // Preview (tunnelling) events are used, so the handler sees the press before items or
            // the ScrollViewer handle it. Both buttons share one handler.
            AssociatedObject.PreviewMouseLeftButtonDown += ButtonDown;
            AssociatedObject.PreviewMouseRightButtonDown += ButtonDown;
        }

        /// <summary>
        /// Detaches methods from PreviewMouseLeftButtonDown/PreviewMouseRightButtonDown events
        /// </summary>        
        protected override void OnDetaching()
        {
            // Unsubscribing mirrors OnAttached so the list holds no reference to this behavior
            // after detaching.
            AssociatedObject.PreviewMouseLeftButtonDown -= ButtonDown;
            AssociatedObject.PreviewMouseRightButtonDown -= ButtonDown;
        }

        /// <summary>
        /// ButtonDown method is used to check whether the user clicked on an empty region or 
        /// not. If the user did then the method will call the command attached to the behavior
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args for the method</param>
        private void ButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no command bound, clicks are ignored and no hit test is done.
            if (null == ClickedCommand)
            {
                return;
            }

            // The position is taken relative to the list, so the hit test runs in the list's own
            // coordinates and only finds elements inside it.
            var hitTestResult = VisualTreeHelper
                .HitTest(AssociatedObject, e.GetPosition(AssociatedObject));

            //Walk up the visual tree to find object, 
            //if its parent is ListViewItem, then user clicked on ListViewItem
            //otherwise they clicked on empty space
            if (hitTestResult.VisualHit.GetType() == typeof(ScrollViewer))
            {
                // GetParentOfType is expected to return the nearest enclosing Control. The command
                // runs only when that is exactly a ListView, not a subclass.
                var control = hitTestResult.VisualHit.GetParentOfType<Control>();

                if (control != null && 
                    control.GetType() == typeof(ListView) &&
                    hitTestResult.VisualHit.GetType() == typeof(ScrollViewer))
                {
                    // The list's DataContext is passed as the command parameter. CanExecute is not
                    // consulted before Execute.
                    ClickedCommand.Execute(AssociatedObject.DataContext);
                }
            }
        }
    }
}
