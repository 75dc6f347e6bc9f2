/*
 * Backs an amplifier drawing whose XAML binds to the control itself, so the constructor makes the
 * control its content's data context. Seven part colours (border, dust cover, cogs, mute buttons,
 * screen, handles and control buttons) are separate notifying properties, and each raises
 * PropertyChanged on every set. Setting the MasterColour dependency property assigns the same
 * colour to all seven parts. Each setter replaces transparent black (#00000000, equal to
 * DefaultColour and to default(Color)) with its own grey, so resetting the master colour restores
 * the standard greys rather than hiding the drawing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daltetia.Host.Views;

/// <summary>
/// Interaction logic for NetworkAmplifierControl.xaml
/// </summary>
public partial class NetworkAmplifierControl : UserControl, INotifyPropertyChanged
{

    public NetworkAmplifierControl()
    {
        InitializeComponent();

        var root = Content as FrameworkElement;
        // When Content is not a FrameworkElement, no data context is assigned here.
        if (root != null) root.DataContext = this;
    }


    private static readonly Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
    public Color DefaultColour { get { return _nullColor; } }
    public static readonly DependencyProperty MasterColourProperty =
        DependencyProperty.Register(
           "MasterColour",
           typeof(Color),
           typeof(NetworkAmplifierControl),
           new PropertyMetadata(default(Color), OnMasterColourChanged));
    public Color MasterColour
    {
        get => (Color)GetValue(MasterColourProperty);
        set => SetValue(MasterColourProperty, value);
    }

    /// <summary>
    /// WPF invokes this only when the effective value changes, so the registered default never
    /// reaches it and the field initialisers supply the first look.
    /// </summary>
    private static void OnMasterColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NetworkAmplifierControl sc)
        {
            // Handle both Color and SolidColorBrush sources
            var newColor = e.NewValue is System.Windows.Media.SolidColorBrush brush
                ? brush.Color
                : (Color)e.NewValue;

            // Every part receives the same colour; each setter then substitutes its own grey only
            // when that colour is transparent black.
            sc.AmpBorderColour        = newColor;
            sc.AmpDustCoverColour     = newColor;
            sc.CogsColour             = newColor;
            sc.AmpMuteButtonsColour   = newColor;
            sc.AmpScreenColour        = newColor;
            sc.AmpHandlesColour       = newColor;
            sc.AmpControlButtonsColour = newColor;
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public Color AmpBorderColour
    {
        get { return _ampBorderColour; }
        set
        {
            if (value == _nullColor)
            {
                // Example: resetting MasterColour gives the border #ffbfbfbf, the dust cover
                // #ffc1c1c1, and the cogs, buttons, screen and handles #ffbebebe.
                value = (Color)ColorConverter.ConvertFromString("#ffbfbfbf");
            }
            _ampBorderColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpBorderColour)));
        }
    }

    public Color AmpDustCoverColour
    {
        get { return _ampDustCoverColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");
            }
            _ampDustCoverColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpDustCoverColour)));
        }
    }

    public Color CogsColour
    {
        get { return _cogsColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _cogsColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CogsColour)));
        }
    }

     /// <summary>
     /// The four setters from here on share the #ffbebebe substitute, so a reset makes these parts
     /// match one another while the border and dust cover differ slightly.
     /// </summary>
     public Color AmpMuteButtonsColour
    {
        get { return _ampMuteButtonsColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _ampMuteButtonsColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpMuteButtonsColour)));
        }
    }

    public Color AmpScreenColour
    {
        get { return _ampScreenColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _ampScreenColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpScreenColour)));
        }
    }

      public Color AmpHandlesColour
    {
        get { return _ampHandlesColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _ampHandlesColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpHandlesColour)));
        }
    }

        public Color AmpControlButtonsColour
    {
        get { return _ampControlButtonsColour; }
        set
        {
            if (value == _nullColor)
            {
                value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
            }
            _ampControlButtonsColour = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AmpControlButtonsColour)));
        }
    }

     /// <summary>
     /// The starting values equal each setter's substitute, so the drawing looks the same before
     /// any MasterColour change as after a reset to default.
     /// </summary>
     private Color _ampBorderColour = (Color)ColorConverter.ConvertFromString("#ffbfbfbf");
     private Color _ampDustCoverColour = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");
    private Color _cogsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _ampMuteButtonsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _ampScreenColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _ampHandlesColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
    private Color _ampControlButtonsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");

    /// <summary>
    /// Raises the same event the setters raise inline, for any property name the caller passes.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
