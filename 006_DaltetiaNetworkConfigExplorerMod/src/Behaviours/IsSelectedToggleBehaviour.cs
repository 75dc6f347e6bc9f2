/*
 * Lets a Border act as a click-to-toggle row: setting this attached flag to true subscribes a
 * left-button handler that flips IsSelected on the Border's view model, and setting it back to
 * false unsubscribes it.
 */
using System.Windows;
using Daltetia.NetworkConfig.Explorer.Module.ViewModel;

namespace Daltetia.NetworkConfig.Explorer.Module.Behaviours;

/// <summary>Toggles a <c>ToggleSelectedViewModel.IsSelected</c> on a single click on a <c>Border</c>, so the whole row
/// acts as the toggle without needing to hit a checkbox itself.</summary>
class IsSelectedToggleBehaviour
{

	public static readonly DependencyProperty ToggleSelectionOnClickProperty =
		DependencyProperty.RegisterAttached("ToggleSelectionOnClick", typeof(bool), typeof(IsSelectedToggleBehaviour), new PropertyMetadata(false, OnToggleSelectionOnClickChanged));

	public static bool GetToggleSelectionOnClick(DependencyObject obj) => (bool)obj.GetValue(ToggleSelectionOnClickProperty);
	public static void SetToggleSelectionOnClick(DependencyObject obj, bool value) => obj.SetValue(ToggleSelectionOnClickProperty, value);

	private static void OnToggleSelectionOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// On anything but a Border, the flag is stored but has no effect.
		if (d is not System.Windows.Controls.Border border) return;
		// WPF calls this only when the value actually changes, so each false-to-true change adds
		// exactly one subscription.
		if ((bool)e.NewValue) border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
		else border.MouseLeftButtonDown -= Border_MouseLeftButtonDown;
	}

	private static void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		// Any other DataContext makes the click a no-op; the event is not marked handled, so it
		// keeps bubbling.
		if (sender is System.Windows.Controls.Border border && border.DataContext is ToggleSelectedViewModel vm)
			vm.IsSelected = !vm.IsSelected;
	}

}
