/*
 * Moves keyboard focus to the next control once a text box's text length reaches its MaxLength, so
 * fixed-width fields can be filled one after another without pressing Tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.Device.Features.Module.Behaviours
{
    internal sealed class AutoTabTextBoxBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.KeyUp += ProcessKey;
        }

        private void ProcessKey(object sender, KeyEventArgs e)
        {
            // Tab and left Shift are skipped so that the key release that brings focus into a box
            // that is already full does not move focus straight out again.
            if (e.Key == Key.Tab || e.Key == Key.LeftShift)
                return;

            if (AssociatedObject.Text.Length >= AssociatedObject.MaxLength)
            {
                var uiElement = (FrameworkElement) e.OriginalSource;

                e.Handled = true;
                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.KeyUp -= ProcessKey;
        }
    }
}
