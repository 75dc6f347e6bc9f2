/*
 * Bindable model of a named theme that holds a fill brush and a border brush. Each setter uses
 * SetProperty, which stores the value and raises PropertyChanged only when it differs from the
 * current one, so bound elements update only on real changes.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace Daltetia.Host.Model
{
    public sealed class ApplicationTheme : BindableBase
    {
        #region Private variables

        private string _name;
        private Brush _colorBrush;
        private Brush _borderColorBrush;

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
        public Brush BorderColorBrush
        {
            get { return _borderColorBrush; }
            set { SetProperty(ref _borderColorBrush, value); }
        }
        #endregion
    }
}
