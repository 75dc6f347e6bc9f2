/*
 * Icon control made of a border, text and item lines, each coloured from a property of the
 * control. Assigning the MasterColour dependency property copies one colour into all three parts.
 * Because the XAML content's DataContext is the control, the PropertyChanged event raised by each
 * setter updates the drawing. Passing exactly #00000000 to a part makes it fall back to its own
 * grey, so that value never reaches the drawing.
 */
namespace Daltetia.Host.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class PresetIcon : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Transparent black used as the "use default" marker. Only an exact match is replaced, so
        /// #00FF0000 is kept as given.
        /// </summary>
        private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");

        // Master colour
        public static readonly DependencyProperty MasterColourProperty = DependencyProperty.Register("MasterColour",
            typeof(Color), typeof(PresetIcon), new PropertyMetadata(default(Color), OnMasterColourChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        Color _borderBrush = (Color)ColorConverter.ConvertFromString("#ffbebebe");

        Color _itemLineColour = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");

        Color _textColour = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");

        public PresetIcon()
        {
            InitializeComponent();

            // The XAML binds to this control's own colour properties. A Binding set on this icon
            // from outside keeps the parent's data context.
            var root = Content as FrameworkElement;
            // If Content is not a FrameworkElement, the inner bindings use the inherited data
            // context instead of this control.
            if (root != null) root.DataContext = this;
        }

        public Color DefaultColour => _nullColor;
        public Color MasterColour
        {
            get { return (Color)GetValue(MasterColourProperty); }
            set { SetValue(MasterColourProperty, value); }
        }

        /// <summary>
        /// WPF runs this only when MasterColour's value changes. Assigning through the setters
        /// gives each part its fallback and its own change notification. Example: a change to
        /// #00000000 yields a border of #ffbebebe, text of #ffc1c1c1 and item lines of #ffc2c2c2.
        /// </summary>
        private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PresetIcon control)
            {
                var colour = e.NewValue is SolidColorBrush brush ? brush.Color : (Color)e.NewValue;

                control.BorderColour = colour;
                control.TextColour = colour;
                control.ItemLineColour = colour;
            }
        }

        // BorderColour
        public Color BorderColour
        {
            get => _borderBrush; 
            set
            {
                if (value == _nullColor)
                {
                    value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                }
                _borderBrush = value;
                // This fires on each set, whether or not the colour differs from the stored one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BorderColour)));
            }
        }

        // itemlineColour
        public Color ItemLineColour
        {
            get => _itemLineColour;
            set
            {
                if (value == _nullColor)
                {
                    value = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");
                }
                _itemLineColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemLineColour)));
            }
        }

        //TextColour
        public Color TextColour
        {
            get => _textColour; 
            set
            {
                if (value == _nullColor)
                {
                    value = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");
                }
                _textColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextColour)));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
