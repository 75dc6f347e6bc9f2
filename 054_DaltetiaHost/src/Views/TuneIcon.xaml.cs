/*
 * Single-colour icon whose XAML draws with the control's ForegroundColour, bound through a
 * DataContext that points at the control itself. Setting the MasterColour dependency property
 * copies its value into ForegroundColour, which raises PropertyChanged so the drawing updates.
 */
namespace Daltetia.Host.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class TuneIcon : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Transparent black marks "no colour"; ForegroundColour stores #ffbebebe in its place.
        /// Other transparent colours, such as #00FF0000, are kept as given.
        /// </summary>
        private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");

        // Master colour
        public static readonly DependencyProperty MasterColourProperty = DependencyProperty.Register("MasterColour",
            typeof(Color), typeof(TuneIcon), new PropertyMetadata(default(Color), OnMasterColourChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        Color _foregroundColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");

        public TuneIcon()
        {
            InitializeComponent();

            // The XAML binds to this control's own properties. An outside Binding on this icon
            // keeps the parent's data context.
            var root = Content as FrameworkElement;
            if (root != null) root.DataContext = this;
        }


        public Color DefaultColour => _nullColor;
        public Color MasterColour
        {
            get { return (Color)GetValue(MasterColourProperty); }
            set { SetValue(MasterColourProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when MasterColour's value changes. Going through the setter keeps
        /// the fallback and the notification in one place. Example: changing MasterColour to
        /// #00000000 leaves ForegroundColour at #ffbebebe.
        /// </summary>
        private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TuneIcon control)
            {
                var colour = e.NewValue is SolidColorBrush brush ? brush.Color : (Color)e.NewValue;

                control.ForegroundColour = colour;
            }
        }

        //ForegroundColour
        public Color ForegroundColour
        {
            get => _foregroundColour; 
            set
            {
                if (value == _nullColor)
                {
                    value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                }
                _foregroundColour = value;
                // Raised on every assignment, including one that stores the same colour again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ForegroundColour)));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
