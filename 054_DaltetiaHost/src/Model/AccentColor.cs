/*
 * Bindable model pairing a display name with a brush; both setters use SetProperty, which raises
 * PropertyChanged only when the new value differs, so bound views refresh.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace Daltetia.Host.Model
{
    public sealed class AccentColor : BindableBase
    {
        #region Private variables

        private string _name;
        private Brush _colorBrush;
        #endregion

        #region Public properties

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public Brush ColorBrush
        {
            get { return _colorBrush; }
            set { SetProperty(ref _colorBrush, value); }
        }
        #endregion
    }
}
