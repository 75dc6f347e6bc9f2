/*
 * Clears keyboard focus whenever the attached element gets a mouse-down, so clicking it takes
 * focus away from whichever control held it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
namespace Daltetia.Core.Behaviors
{
    public class ClearFocusOnClickBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseDown += AssociatedObject_MouseDown;
            base.OnAttached();
        }
        static void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e) => Keyboard.ClearFocus();

        protected override void OnDetaching()
        {
            // Detaching unsubscribes the same handler, so the element stops clearing focus once
            // the behavior is removed.
            AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
            base.OnDetaching();
        }
    }
}
