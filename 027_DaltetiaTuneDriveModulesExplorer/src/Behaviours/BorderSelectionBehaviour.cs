/*
 * Turns a left mouse press on the attached Border into one of two bound commands, both given the
 * same bound CommandParameter. The command is chosen on each press from the shared
 * ItemPickModeNotifier.SelectionMode, so a mode switch takes effect on the next click without
 * rebinding anything. The handler is hooked in OnAttached and removed in OnDetaching.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class BorderSelectionBehaviour : Behavior<System.Windows.Controls.Border>
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter),
            typeof(object),
            typeof(BorderSelectionBehaviour),
            new PropertyMetadata(default(object)));

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public static readonly DependencyProperty MultiSelectCommandProperty = DependencyProperty.Register(
            nameof(MultiSelectCommand),
            typeof(ICommand),
            typeof(BorderSelectionBehaviour),
            new PropertyMetadata(default(ICommand)));

        public ICommand MultiSelectCommand
        {
            get => (ICommand)GetValue(MultiSelectCommandProperty);
            set => SetValue(MultiSelectCommandProperty, value);
        }

        public static readonly DependencyProperty SingleSelectCommandProperty = DependencyProperty.Register(
            nameof(SingleSelectCommand),
            typeof(ICommand),
            typeof(BorderSelectionBehaviour),
            new PropertyMetadata(default(ICommand)));

        public ICommand SingleSelectCommand
        {
            get => (ICommand)GetValue(SingleSelectCommandProperty);
            set => SetValue(SingleSelectCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;
        }

        private void AssociatedObject_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The mode is read at click time rather than cached. e.Handled is never set, so the
            // press keeps routing to other handlers after the command runs.
            switch(Daltetia.Host.Infrastructure.ItemPickModeNotifier.SelectionMode)
            {
                case Daltetia.Host.Infrastructure.ItemPickMode.SinglePick: SingleSelectCommand?.Execute(CommandParameter); break;
                case Daltetia.Host.Infrastructure.ItemPickMode.MultiPick: MultiSelectCommand?.Execute(CommandParameter); break;
                // Any mode other than the two listed falls back to single selection. A null
                // command means the press does nothing.
                default:
                    SingleSelectCommand?.Execute(CommandParameter); break;
            }
        }

        protected override void OnDetaching()
        {
            // The Border's event holds a reference to this behaviour, so removing the handler
            // stops a detached behaviour from still firing commands on presses.
            AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
        }
    }
}
