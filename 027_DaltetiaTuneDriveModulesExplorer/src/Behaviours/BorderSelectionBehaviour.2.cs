/*
 * Runs one of two bound commands when the left mouse button is pressed on the attached Border,
 * passing the bound CommandParameter. The command is chosen at click time from the static
 * ItemPickModeNotifier.SelectionMode: MultiSelect runs MultiSelectCommand, and every other mode
 * runs SingleSelectCommand. A command left unbound is skipped. The mouse handler is added in
 * OnAttached and removed in OnDetaching, so the behaviour only reacts while it is attached.
 */
using Daltetia.Host.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Daltetia.TuneDriveModules.Explorer.Module.Behaviours
{
    public sealed class BorderSelectionBehaviour : Behavior<Border>
    {
        /// <summary>
        /// Value handed unchanged to whichever command runs; with no binding it stays at the
        /// registered default of null.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(
                "CommandParameter",
                typeof(object),
                typeof(BorderSelectionBehaviour),
                new PropertyMetadata());

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        
        public ICommand MultiSelectCommand
        {
            get { return (ICommand)GetValue(MultiSelectCommandProperty); }
            set { SetValue(MultiSelectCommandProperty, value); }
        }

        public static readonly DependencyProperty MultiSelectCommandProperty =
           DependencyProperty.Register("MultiSelectCommand",
           typeof(ICommand),
           typeof(BorderSelectionBehaviour), new PropertyMetadata());

        public ICommand SingleSelectCommand
        {
            get { return (ICommand)GetValue(SingleSelectCommandProperty); }
            set { SetValue(SingleSelectCommandProperty, value); }
        }

        public static readonly DependencyProperty SingleSelectCommandProperty =
           DependencyProperty.Register("SingleSelectCommand",
           typeof(ICommand),
           typeof(BorderSelectionBehaviour), new PropertyMetadata());


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseLeftButtonDown;

        }

        /// <summary>
        /// The mode is read from shared static state on each press, so a mode switch made elsewhere
        /// applies to the next click without rebinding anything.
        /// </summary>
        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            switch (ItemPickModeNotifier.SelectionMode)
            {
                case ItemPickMode.Single:

                    SingleSelectCommand?.Execute(CommandParameter);

                    break;
                case ItemPickMode.MultiSelect:

                    MultiSelectCommand?.Execute(CommandParameter);

                    break;
                // Unknown and any unlisted mode fall back to single selection, so a click always
                // has a command to try.
                case ItemPickMode.Unknown:
                default:

                    SingleSelectCommand?.Execute(CommandParameter);

                    break;
            }
        }

        protected override void OnDetaching()
        {
            // Removing the handler stops a detached behaviour from firing commands for a Border it
            // no longer belongs to.
            AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseLeftButtonDown;
        }
    }
}
