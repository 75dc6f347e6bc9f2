/*
 * Attached behavior for a ListView that runs ClickedCommand, passing the list's DataContext, when
 * the left or right mouse button is pressed on empty list space rather than on an item. It hooks
 * the preview button-down events so it sees the press before the list does, and it does not mark
 * them handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	internal sealed class ListViewEmptyRegionClickedBehavior : Behavior<ListView>
	{
		public ICommand ClickedCommand
		{
			get { return (ICommand)GetValue(ClickedCommandProperty); }
			set { SetValue(ClickedCommandProperty, value); }
		}

		// Using a DependencyProperty as the backing store for ClickedCommand.
		public static readonly DependencyProperty ClickedCommandProperty =
			DependencyProperty.Register("ClickedCommand", typeof(ICommand), typeof(ListViewEmptyRegionClickedBehavior), new PropertyMetadata(null));

		protected override void OnAttached()
		{
			AssociatedObject.PreviewMouseLeftButtonDown += ButtonDown;
			AssociatedObject.PreviewMouseRightButtonDown += ButtonDown;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.PreviewMouseLeftButtonDown -= ButtonDown;
			AssociatedObject.PreviewMouseRightButtonDown -= ButtonDown;
		}

		/// <summary>
		/// Hit-tests at the press point. The type must be exactly ScrollViewer and the Control from
		/// GetParentOfType exactly ListView, with subclasses rejected.
		/// </summary>
		private void ButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ClickedCommand == null)
			{
				return;
			}

			var visualHit = (AssociatedObject as Visual);
			var hitTestResult = VisualTreeHelper.HitTest(visualHit, e.GetPosition(AssociatedObject));
			
			if (hitTestResult.VisualHit.GetType() == typeof(ScrollViewer))
			{
				var parent = hitTestResult.VisualHit.GetParentOfType<Control>();
				if (parent != null)
				{
					if (parent.GetType() == typeof(ListView))
					{
						if(hitTestResult.VisualHit.GetType() == typeof(ScrollViewer))
						{
							ClickedCommand.Execute(AssociatedObject.DataContext);
						}
					}
				}
			}
		}
	}
}
