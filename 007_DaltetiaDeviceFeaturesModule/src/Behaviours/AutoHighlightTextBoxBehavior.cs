/*
 * Selects all of a text box's contents whenever it gains focus, so typing replaces the old value.
 * The handler is subscribed on attach and removed again on detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Daltetia.Device.Features.Module.Behaviours
{
    internal sealed class AutoHighlightTextBoxBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.GotFocus += AssociatedObject_GotFocus;
        }
        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
        }
    }
}
