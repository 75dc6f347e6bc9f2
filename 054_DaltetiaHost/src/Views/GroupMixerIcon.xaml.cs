/*
 * Backs an icon control whose XAML binds to the control itself, so the constructor makes the
 * control its content's data context. Setting the MasterColour dependency property pushes one
 * colour into both BorderColour and ItemLineColour, and each setter raises PropertyChanged on
 * every set. Transparent black (#00000000, which is DefaultColour and also default(Color)) is
 * swapped for a per-part grey, so resetting the master colour brings back the standard look.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Host.Views;

/// <summary>
/// Interaction logic for GroupMixerIcon.xaml
/// </summary>
public partial class GroupMixerIcon : UserControl, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
    public Color DefaultColour { get { return _nullColor; } }
    public static readonly DependencyProperty MasterColourProperty =
        DependencyProperty.Register(
           "MasterColour",
           typeof(Color),
           typeof(GroupMixerIcon),
           new PropertyMetadata(default(Color), OnMasterColourChanged));
    public Color MasterColour
    {
        get => (Color)GetValue(MasterColourProperty);
        set => SetValue(MasterColourProperty, value);
    }

    /// <summary>
    /// WPF runs this only when the effective value of MasterColour changes; the registered default
    /// alone never reaches it.
    /// </summary>
    private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is GroupMixerIcon sc)
        {
            var newColor = e.NewValue is SolidColorBrush brush
                ? brush.Color
                : (Color)e.NewValue;

            sc.BorderColour    = newColor;
            sc.ItemLineColour  = newColor;
        }
    }
    public Color BorderColour
    {
        get { return _borderBrush; }
        set
        {
            if (value == _nullColor)
            {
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
                // Example: a master colour of #00000000 gives the item lines #ffc2c2c2 while the
                // border takes #ffbebebe.
                value = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");
            }
            _itemLineColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemLineColour)));
        }
    }
    /// <summary>
    /// The starting values match the setters' substitutes, so the icon is grey until a non-default
    /// MasterColour is set.
    /// </summary>
    private Color _borderBrush = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _itemLineColour = (Color)ColorConverter.ConvertFromString("#ffc2c2c2");

    public GroupMixerIcon()
    {
        InitializeComponent();

        var root = Content as FrameworkElement;
        if (root != null) root.DataContext = this;
    }


    /// <summary>
    /// Raises the same event the setters raise inline, for any property name the caller passes.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
