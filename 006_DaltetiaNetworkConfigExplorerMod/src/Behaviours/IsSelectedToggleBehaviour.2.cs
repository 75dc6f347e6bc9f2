/*
 * Lets a Border flip the IsSelected flag of its ToggleSelectedViewModel data context on each left
 * mouse press. Setting the attached ToggleSelectionOnClick property to true subscribes one shared
 * static handler, and setting it to false removes it. The handler reads the view model at click
 * time, so a later DataContext change is picked up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Behaviours
{
    class IsSelectedToggleBehaviour
    {
        public static readonly DependencyProperty ToggleSelectionOnClickProperty =
            DependencyProperty.RegisterAttached(
                "ToggleSelectionOnClick",
                typeof(bool),
                typeof(IsSelectedToggleBehaviour),
                new PropertyMetadata(false, OnToggleSelectionOnClickChanged));

        public static bool GetToggleSelectionOnClick(DependencyObject obj) => (bool)obj.GetValue(ToggleSelectionOnClickProperty);
        public static void SetToggleSelectionOnClick(DependencyObject obj, bool value) => obj.SetValue(ToggleSelectionOnClickProperty, value);
        private static void OnToggleSelectionOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Border is wired. On any other element the value is stored but has no effect.
            if (d is Border border)
            {
                // The callback runs only when the value actually changes, so setting true twice
                // does not subscribe the handler twice.
                if ((bool)e.NewValue)
                    border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                else
                    border.MouseLeftButtonDown -= Border_MouseLeftButtonDown;
            }
        }

        private static void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is ToggleSelectedViewModel vm)
            {
                // The event is not marked handled, so it still bubbles to parent elements.
                vm.IsSelected = !vm.IsSelected;
            }
        }
    }
}
