/*
 * Backs an icon control whose XAML binds to its own colour properties; BorderColour,
 * ItemLineColour and TextColour each raise PropertyChanged on every set. Setting the MasterColour
 * dependency property drives all three from one colour. A setter given transparent black
 * (#00000000, the value of DefaultColour and of default(Color)) stores that part's grey instead,
 * so resetting the master colour returns the icon to its standard look.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace Daltetia.Host.Views;

/// <summary>
/// Interaction logic for SessionIcon.xaml
/// </summary>
public partial class SessionIcon : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// These starting values equal the setters' substitutes, so the icon is grey before any change;
    /// the registered default never triggers the callback.
    /// </summary>
    private Color _borderBrush = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _itemLineColour = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");
    private Color _textColour = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");

    public SessionIcon()
    {
        InitializeComponent();
        // The XAML's bindings resolve against this control; a Binding set on this icon from
        // outside keeps the parent's data context.
        var root = Content as FrameworkElement;
        if (root != null) root.DataContext = this;
    }
    private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
    public Color DefaultColour => _nullColor;
    public static readonly DependencyProperty MasterColourProperty =
        DependencyProperty.Register(
           "MasterColour",
           typeof(Color),
           typeof(SessionIcon),
           new PropertyMetadata(default(Color), OnMasterColourChanged));
    public Color MasterColour
    {
        get => (Color)GetValue(MasterColourProperty);
        set => SetValue(MasterColourProperty, value);
    }

    /// <summary>
    /// WPF calls this only when the effective value of MasterColour changes, and then writes all
    /// three part colours in turn.
    /// </summary>
    private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is SessionIcon sc)
        {
            var newColor = e.NewValue is SolidColorBrush brush
                ? brush.Color
                : (Color)e.NewValue;

            sc.BorderColour     = newColor;
            sc.TextColour       = newColor;
            sc.ItemLineColour   = newColor;
        }
    }

    public Color BorderColour
    {
        get { return _borderBrush; }
        set
        {
            if (value == _nullColor)
            {
                // Example: a reset master colour makes the border #ffbebebe, the item lines
                // #ffc2c2c2 and the text #ffc1c1c1.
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

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the same event the setters raise inline, for any name the caller passes.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
