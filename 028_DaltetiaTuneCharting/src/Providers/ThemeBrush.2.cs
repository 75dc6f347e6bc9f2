/*
 * Holds a light-theme brush and a dark-theme brush as bindable properties that notify when
 * replaced.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Providers
{
	public sealed class ThemeBrush : BindableBase
    {
		private Brush _darkThemeBrush;
		private Brush _lightThemeBrush;

		public Brush DarkThemeBrush
		{
			get { return _darkThemeBrush; }
			// SetProperty raises PropertyChanged only when the new brush differs from the stored
			// one.
			set { SetProperty(ref _darkThemeBrush, value); }
		}

		public Brush LightThemeBrush
		{
			get { return _lightThemeBrush; }
			set { SetProperty(ref _lightThemeBrush, value); }
		}

		/// <summary>
		/// Writes the fields directly, so construction raises no change notifications.
		/// </summary>
		public ThemeBrush(
			Brush lightThemeBrush,
			Brush darkThemeBrush
		)
		{
			_lightThemeBrush = lightThemeBrush;
			_darkThemeBrush = darkThemeBrush;
		}
	}
}
