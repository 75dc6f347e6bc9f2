/*
 * Turns upward mouse-wheel movement over a control into a one-step move to the right on a bound
 * cursor provider, then gives focus to a bound control. Both targets are dependency properties, so
 * XAML can set them through data binding, and either may be left unset because each call is
 * null-conditional. Downward or zero wheel movement does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Daltetia.Core.Behaviors;

namespace Daltetia.Device.Features.Module.Behaviours
{
    internal sealed class OnMouseWheelMoveCursorRightBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register(
            "Cursor", typeof(IDialBehaviourCursorProvider), typeof(OnMouseWheelMoveCursorRightBehavior));

        public IDialBehaviourCursorProvider Cursor
        {
            get => (IDialBehaviourCursorProvider)GetValue( CursorProperty );
            set => SetValue( CursorProperty, value );
        }

        public static readonly DependencyProperty FocusControlProperty = DependencyProperty.Register(
            "FocusControl", typeof(Control), typeof(OnMouseWheelMoveCursorRightBehavior));


        public Control FocusControl
        {
            get => (Control)GetValue(FocusControlProperty);
            set => SetValue(FocusControlProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseWheel += AssociatedObject_MouseWheel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseWheel -= AssociatedObject_MouseWheel;
        }

        private void AssociatedObject_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Math.Sign reduces the delta to -1, 0 or 1, so a delta of 120 or 240 gives the same
            // single step to the right.
            var sign = System.Math.Sign(e.Delta);
            if (sign == 1)
            {
                Cursor?.MoveRight(1);
                FocusControl?.Focus();
            }
        }
    }
}
