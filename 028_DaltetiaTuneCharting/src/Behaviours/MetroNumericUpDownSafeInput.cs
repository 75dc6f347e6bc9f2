/*
 * Makes a MahApps NumericUpDown push its bound Value to the source only at chosen moments: when
 * Enter or line-feed is released, when the up or down buttons are used, and when the mouse wheel
 * spins. OnAttached requires a Value binding with an explicit trigger and hooks the four events.
 * Each handler calls UpdateSource on the cached binding, and OnDetaching unhooks the events.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MahApps.Metro.Controls;
using System.Windows.Interactivity;

namespace Daltetia.Tune.Charting.Behaviours
{
    /// <summary>
    /// Encapsulates knowledge of validation and conversion from the form input.
    /// </summary>
    public sealed class MetroNumericUpDownSafeInput : Behavior<NumericUpDown>
    {
        /// <summary>
        /// Value binding expression found in OnAttached; every handler below calls UpdateSource on
        /// it.
        /// </summary>
        BindingExpression _binding;

        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            _binding = AssociatedObject.GetBindingExpression( NumericUpDown.ValueProperty );
            if ( _binding == null )
                throw new InvalidOperationException( );     //For template pane, must have the binding made set.

            // With any trigger other than Explicit the binding would update on its own, so
            // attaching fails instead.
            if ( _binding.ParentBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit )
                throw new InvalidOperationException( );

            AssociatedObject.KeyUp += KeyUp;
            AssociatedObject.ValueIncremented += UpdownChanged;
            AssociatedObject.ValueDecremented += UpdownChanged;
            AssociatedObject.MouseWheel += MouseWheelSpun;
        }

        void MouseWheelSpun( object sender, MouseWheelEventArgs e )
        {
            _binding.UpdateSource( );
        }

        void UpdownChanged( object sender, NumericUpDownChangedRoutedEventArgs args )
        {
            _binding.UpdateSource( );
        }

        void KeyUp( object sender, KeyEventArgs e )
        {
            // Other keys leave the source untouched.
            if ( e.Key != Key.Return && e.Key != Key.LineFeed )
                return;

            _binding.UpdateSource( );
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyUp -= KeyUp;
            AssociatedObject.ValueIncremented -= UpdownChanged;
            AssociatedObject.ValueDecremented -= UpdownChanged;
            AssociatedObject.MouseWheel -= MouseWheelSpun;
        }

        #endregion
    }
}
