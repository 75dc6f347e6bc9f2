using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

namespace Daltetia.Host.Views
{
    /// <summary>
    /// Interaction logic for FullModeIcon.xaml
    /// </summary>
    public partial class FullModeIcon : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Private variables
    
        /// <summary>
        /// Fully transparent black is the "no colour" value; the setters below replace it with each
        /// part's default.
        /// </summary>
        Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
        /// <summary>
        /// Backing fields for bound properties
        /// </summary>
        Color _toolColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _detailColour = (Color)ColorConverter.ConvertFromString("#ff999999");

        #endregion
        public Color DefaultColour { get { return _nullColor; } }

        #region Master Colour for all

        /// <summary>
        /// The colour for other property to retreive
        /// </summary>
        public Color MasterColour
        {
            get { return (Color)GetValue(MasterColourProperty); }
            set { SetValue(MasterColourProperty, value); }
        }
        /// <summary>
        /// View MVVM binding for propagating a value done through the DependencyProperty against the master colour
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the target icon is taken from d; any other object is
            // ignored.
            var icon = d as FullModeIcon;
            if (icon != null)
            {
                Color colour;
                // A SolidColorBrush gives its Color; any other value is unboxed as a Color and
                // throws if it is of another type.
                var brush = e.NewValue as SolidColorBrush;
                if (brush != null)
                    colour = brush.Color;
                else
                    colour = (Color)e.NewValue;
                icon.ToolColour = colour;
                icon.DetailColour = colour;
            }
        }

        /// <summary>
        /// Dependency property underlying field
        /// </summary>
        public static readonly DependencyProperty MasterColourProperty =
          DependencyProperty.Register("MasterColour", typeof(Color), typeof(FullModeIcon),
                                      new PropertyMetadata(new PropertyChangedCallback(OnMasterColourChanged)));

        #endregion Master Colour Propagation

        /// <summary>
        /// View MVVM properties bound up with the view's highlight controls
        /// </summary>
        public Color ToolColour
        {
            get { return _toolColour; }
            set
            {
                // Transparent becomes this part's default grey, so setting MasterColour to
                // DefaultColour restores both parts.
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _toolColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToolColour"));
            }
        }
        public Color DetailColour
        {
            get { return _detailColour; }
            set
            {
                // The default here must match the field initialiser for DetailColour.
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ff999999");
                _detailColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DetailColour"));
            }
        }

        public FullModeIcon()
        {
            InitializeComponent();
            // The icon's own content binds against the icon; bindings set on this control by a
            // parent keep the parent's data context.
            var root = Content as FrameworkElement;
            if (root != null) root.DataContext = this;
        }
    }
}
