/*
 * Backs an icon control whose XAML binds to the control itself, so the constructor makes the
 * control its content's data context. BorderColour, ItemLineColour and TextColour each raise
 * PropertyChanged on every set, and setting the MasterColour dependency property copies one colour
 * into all three. Transparent black (#00000000, which is both DefaultColour and default(Color)) is
 * replaced by each part's grey, so a master colour reset to default restores the standard look.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Host.Views;

/// <summary>
/// Interaction logic for XoverNoTextIcon.xaml
/// </summary>
public partial class XoverNoTextIcon : UserControl, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;


    private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
    public Color DefaultColour { get { return _nullColor; } }
    public static readonly DependencyProperty MasterColourProperty =
        DependencyProperty.Register(
           "MasterColour",
           typeof(Color),
           typeof(XoverNoTextIcon),
           new PropertyMetadata(default(Color), OnMasterColourChanged));
    public Color MasterColour
    {
        get => (Color)GetValue(MasterColourProperty);
        set => SetValue(MasterColourProperty, value);
    }

    /// <summary>
    /// WPF runs this only when the effective value of MasterColour changes, so the initial default
    /// leaves the field values in place.
    /// </summary>
    private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is XoverNoTextIcon sc)
        {
            var newColor = e.NewValue is SolidColorBrush brush
                ? brush.Color
                : (Color)e.NewValue;

            sc.BorderColour   = newColor;
            sc.TextColour     = newColor;
            sc.ItemLineColour = newColor;
        }
    }
    public Color BorderColour
    {
        get { return _borderBrush; }
        set
        {
            if (value == _nullColor)
            {
                // Example: a reset master colour yields a border of #ffbebebe, item lines of
                // #ffc2c2c2 and text of #ffc1c1c1, so no part can be set fully transparent.
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _borderBrush = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BorderColour)));
        }
    }

    public Color ItemLineColour
    {
        get { return _itemLineColour; }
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
    public Color TextColour
    {
        get { return _textColour; }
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
    /// <summary>
    /// The starting values match the setters' substitutes, so the icon looks the same before any
    /// change as after a reset.
    /// </summary>
    private Color _borderBrush = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _itemLineColour = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");
    private Color _textColour = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");

    public XoverNoTextIcon()
    {
        InitializeComponent();

        var root = Content as FrameworkElement;
        if (root != null) root.DataContext = this;
    }


    /// <summary>
    /// Raises the same event the setters raise inline, for any property name passed.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
