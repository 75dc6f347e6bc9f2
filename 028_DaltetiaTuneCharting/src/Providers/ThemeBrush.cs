/*
 * Holds a pair of brushes, one for the light theme and one for the dark theme. Replacing either
 * one raises a property-changed notification through Prism's SetProperty, so bound views pick up
 * the change.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace Daltetia.Tune.Charting.Providers
{
    public sealed class ThemeBrush : BindableBase
    {
        private Brush _darkThemeBrush;
        public Brush DarkThemeBrush
        {
            get => _darkThemeBrush;
            set => SetProperty(ref _darkThemeBrush, value);
        }

        private Brush _lightThemeBrush;

        public Brush LightThemeBrush
        {
            get => _lightThemeBrush;
            set => SetProperty(ref _lightThemeBrush, value);
        }

        public ThemeBrush(Brush lightThemeBrush, Brush darkThemeBrush)
        {
            _lightThemeBrush = lightThemeBrush;
            _darkThemeBrush = darkThemeBrush;
        }
    }
}
