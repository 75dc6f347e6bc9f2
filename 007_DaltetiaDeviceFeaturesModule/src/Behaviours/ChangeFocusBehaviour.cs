/*
 * Routes focus from a composite control to the first TextBox found inside it. A mouse press,
 * Return or F2 focuses that box with the caret at the start, and a double-click also selects its
 * whole text. Both focus helpers find the box through TreeHelper.FindChild with an empty name.
 * They queue their work at Background dispatcher priority, so it runs after the current input
 * event has finished processing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using MahApps.Metro.Controls;

namespace Daltetia.Device.Features.Module.Behaviours
{
    internal sealed class ChangeFocusBehaviour : Behavior<Control>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseDown += ChangeFocus;
            AssociatedObject.MouseDoubleClick += ChangeFocusAndHighlight;
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;
        }


        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseDown -= ChangeFocus;
            AssociatedObject.MouseDoubleClick -= ChangeFocusAndHighlight;
            AssociatedObject.KeyUp -= AssociatedObject_KeyUp;
        }

        private void MakeInputFocus()
        {
            var textBox = TreeHelper.FindChild<TextBox>(AssociatedObject, "");
            textBox.BeginInvoke(() =>
            {
                textBox.SelectionStart = 0;
                textBox.Focus();
            }, DispatcherPriority.Background);
        }

        private void MakeInputFocusAndSelect()
        {
            var textBox = TreeHelper.FindChild<TextBox>(AssociatedObject, "");
            textBox.BeginInvoke(() =>
            {
                textBox.SelectionStart = 0;
                textBox.Focus();
                // Selecting from 0 to the full text length highlights everything; for the text
                // "12.5" this is Select(0, 4).
                textBox.Select(0, textBox.Text.Length);
            }, DispatcherPriority.Background);
        }

        private void ChangeFocus(object sender, MouseButtonEventArgs e)
        {       
            if (object.Equals(sender, AssociatedObject))
            {
                MakeInputFocus();
            }
        }

        private void ChangeFocusAndHighlight(object sender, MouseButtonEventArgs e)
        {           
            if (object.Equals(sender, AssociatedObject))
            {
                MakeInputFocusAndSelect();
            }
        }

        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return and F2 are acted on and marked handled; every other key passes through
            // unchanged.
            switch (e.Key)
            {
                case Key.Return:
                case Key.F2:
                    MakeInputFocus(); 
                    e.Handled = true;
                    break;
            }
        }
    }
}
