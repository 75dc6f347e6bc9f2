/*
 * Turns a TextBox into a dial. Mouse-wheel turns and the Up, Down, Page Up and Page Down keys move
 * the cursor object set in Cursor, and focusing the box calls its Situate method. The handlers are
 * wired only while the box is enabled, hit-test visible and focusable. A change to any of those
 * three re-runs the wiring.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.Core.Behaviors
{
    public sealed class TextBoxDialBehaviour : Behavior<TextBox>
    {
        /// <summary>
        /// Has no default value, so Cursor is null until it is set, and every move is then skipped
        /// by the null-conditional calls.
        /// </summary>
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register(nameof(Cursor), typeof(IDialBehaviourCursorProvider), typeof(TextBoxDialBehaviour), new PropertyMetadata());
        /// <summary>
        /// When true, wheel events are marked handled, so ancestors such as a ScrollViewer do not
        /// also act on them.
        /// </summary>
        public static readonly DependencyProperty ConsumeScrollEventProperty = DependencyProperty.Register(nameof(ConsumeScrollEvent), typeof(bool), typeof(TextBoxDialBehaviour), new UIPropertyMetadata(false));

        public bool ConsumeScrollEvent
        {
            get => (bool)GetValue(ConsumeScrollEventProperty);
            set => SetValue(ConsumeScrollEventProperty, value);
        }

        public IDialBehaviourCursorProvider Cursor
        {
            get { return (IDialBehaviourCursorProvider)GetValue(CursorProperty); }
            set { SetValue(CursorProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.IsEnabledChanged += DependencyPropertyChanged;
            AssociatedObject.IsHitTestVisibleChanged += DependencyPropertyChanged;
            AssociatedObject.FocusableChanged += DependencyPropertyChanged;
            EvalIsSuppresed();
        }

        void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Page Up move right, and Down and Page Down move left, by 1 or 10 steps; the
            // key event is not marked handled.
            if (e.Key == Key.Up)
                Cursor?.MoveRight(1);
            else if (e.Key == Key.Down)
                Cursor?.MoveLeft(1);
            else if (e.Key == Key.PageUp)
                Cursor?.MoveRight(10);
            else if (e.Key == Key.PageDown)
                Cursor?.MoveLeft(10);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseWheel -= AssociatedObject_MouseWheel;
            AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            AssociatedObject.IsEnabledChanged -= DependencyPropertyChanged;
            AssociatedObject.IsHitTestVisibleChanged -= DependencyPropertyChanged;
            AssociatedObject.FocusableChanged -= DependencyPropertyChanged;
        }

        void AssociatedObject_GotFocus(object sender, RoutedEventArgs e) => Cursor?.Situate();

        /// <summary>
        /// Starting at int.MaxValue lets the first nonzero wheel delta become the minimum.
        /// </summary>
        public TextBoxDialBehaviour() => _minDelta = int.MaxValue;

        int _minDelta;

        void AssociatedObject_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input is ignored unless the text box itself has focus.
            if (!AssociatedObject.IsFocused)
                return;

            var absoluteDelta = Math.Abs(e.Delta);
            if (absoluteDelta == 0)
                return;
            _minDelta = Math.Min(absoluteDelta, _minDelta);
            var isDecrement = Math.Sign(e.Delta) < 0;
            // Each turn is divided by the smallest delta seen so far, with integer division. After
            // a delta of 120, a delta of 240 gives 2 steps and 180 gives 1. A later delta of 40
            // lowers the minimum, so 120 then gives 3.
            var deltaScale = absoluteDelta / _minDelta;

            if (isDecrement)
                Cursor?.MoveLeft(deltaScale);
            else Cursor?.MoveRight(deltaScale);
            if (ConsumeScrollEvent)
                e.Handled = true;
        }

        bool _isSuppressed;

        void DependencyPropertyChanged(object sender, DependencyPropertyChangedEventArgs e) => EvalIsSuppresed();

        void EvalIsSuppresed()
        {
            // Any one of disabled, hidden from hit testing or not focusable suppresses the dial by
            // removing the three input handlers.
            _isSuppressed = !AssociatedObject.IsEnabled || !AssociatedObject.IsHitTestVisible || !AssociatedObject.Focusable;
            if (_isSuppressed)
            {
                AssociatedObject.MouseWheel -= AssociatedObject_MouseWheel;
                AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
                AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            }
            else
            {
                AssociatedObject.MouseWheel += AssociatedObject_MouseWheel;
                AssociatedObject.GotFocus += AssociatedObject_GotFocus;
                AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            }
        }
    }
}
