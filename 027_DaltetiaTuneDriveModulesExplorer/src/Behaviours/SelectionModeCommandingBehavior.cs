/*
 * Routes a Button's presses to one of two commands according to the shared pick mode in
 * ItemPickModeNotifier.SelectionMode, which is read at each event rather than cached. In
 * multi-pick mode the left press is caught in its preview phase, MultiSelectCommand runs and the
 * event is marked handled. In single-pick mode the Click runs SingleSelectCommand, and the
 * Button's own Command is held back for that click. Both handlers are hooked in OnAttached and
 * unhooked in OnDetaching, so they act only while the behavior is attached.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Daltetia.Host.Infrastructure;
using System.Windows.Interactivity;
using System.Windows;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class SelectionModeCommandingBehavior : Behavior<Button>
    {
        /// <summary>
        /// Passed unchanged to whichever of the two commands runs, and it may be null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(SelectionModeCommandingBehavior));

        public static readonly DependencyProperty MultiSelectCommandProperty = DependencyProperty.Register(nameof(MultiSelectCommand), typeof(ICommand), typeof(SelectionModeCommandingBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty SingleSelectCommandProperty = DependencyProperty.Register(nameof(SingleSelectCommand), typeof(ICommand), typeof(SelectionModeCommandingBehavior), new PropertyMetadata(null));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand MultiSelectCommand
        {
            get => (ICommand)GetValue(MultiSelectCommandProperty);
            set => SetValue(MultiSelectCommandProperty, value);
        }

        public ICommand SingleSelectCommand
        {
            get => (ICommand)GetValue(SingleSelectCommandProperty);
            set => SetValue(SingleSelectCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewMouseLeftButtonDown += this.AssociatedObject_PreviewMouseLeftButtonDown;
            this.AssociatedObject.Click += this.AssociatedObject_Click;
        }

        void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            switch (ItemPickModeNotifier.SelectionMode)
            {
                case ItemPickMode.SinglePick:
                    // A null SingleSelectCommand is skipped, yet the click is still marked handled
                    // and the Button's Command is still held back.
                    this.SingleSelectCommand?.Execute(this.CommandParameter);
                    e.Handled = true;
                    // The Button runs its own Command after Click even when Click is handled, so
                    // that Command is set aside until this click has finished.
                    var button = this.AssociatedObject;
                    var ownCommand = button.Command;
                    if (ownCommand != null)
                    {
                        button.SetCurrentValue(Button.CommandProperty, null);
                        // BeginInvoke queues the restore behind the current click. SetCurrentValue
                        // keeps any binding on Command in place instead of replacing it with a
                        // local value.
                        button.Dispatcher.BeginInvoke(new Action(() => button.SetCurrentValue(Button.CommandProperty, ownCommand)));
                    }
                    return;
            }
        }

        void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (ItemPickModeNotifier.SelectionMode)
            {
                case ItemPickMode.MultiPick:
                    this.MultiSelectCommand?.Execute(this.CommandParameter);
                    e.Handled = true;
                    return;
            }
            // Outside multi-pick the press is left unhandled so the Button can still raise Click,
            // which the single-pick path relies on.
            e.Handled = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.AssociatedObject_PreviewMouseLeftButtonDown;
            this.AssociatedObject.Click -= this.AssociatedObject_Click;
        }
    }
}
