/*
 * Icon control whose seven part colours are bindable properties. Each part starts at a grey
 * default, reverts to that default when set to transparent black (_nullColor), and raises
 * PropertyChanged on every set. Setting the MasterColour dependency property copies one colour
 * into all seven parts through OnMasterColourChanged. The constructor points the XAML root's
 * DataContext at the control itself, so the parts bind to these properties while a parent can
 * still bind MasterColour from its own context.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

namespace Daltetia.Host.Views
{
    /// <summary>
    /// Interaction logic for SetupIcon.xaml
    /// </summary>
    public partial class SetupIcon : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Private variables
    
        /// <summary>
        /// Sentinel for "no colour": a part setter given this value stores its own default instead.
        /// DefaultColour exposes it for bindings.
        /// </summary>
        Color _nullColor = (Color)ColorConverter.ConvertFromString("#00000000");
        /// <summary>
        /// Backing fields for bound properties
        /// </summary>
        Color _ampBorderColour = (Color)ColorConverter.ConvertFromString("#ffbfbfbf");
        Color _ampDustCoverColour = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");
        /// <summary>
        /// These five parts share #ffbebebe, while the border and dust cover above use their own
        /// shades; each default is repeated in its setter, so changing one means changing both.
        /// </summary>
        Color _cogsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _ampMuteButtonsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _ampScreenColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _ampHandlesColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _ampControlButtonsColour = (Color)ColorConverter.ConvertFromString("#ffbebebe");
        Color _masterColour = (Color)ColorConverter.ConvertFromString("#00000000");

        #endregion
        public Color DefaultColour { get { return _nullColor; } }

        #region Master Colour for all

        /// <summary>
        /// The colour for other property to retreive
        /// </summary>
        public Color MasterColour
        {
            // Reads go through the dependency property system, so a value set by a binding or
            // style is returned.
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
            // The callback is static and shared by all instances, so d tells which icon changed;
            // WPF calls it only when the new value differs from the old, so setting the same
            // MasterColour again does not undo parts changed individually since.
            var icon = d as SetupIcon;
            if (icon != null)
            {
                Color colour;
                var brush = e.NewValue as SolidColorBrush;
                if (brush != null)
                    colour = brush.Color;
                else
                    colour = (Color)e.NewValue;
                // Each assignment goes through the part setter, so each raises its own
                // PropertyChanged; for example, MasterColour = Colors.Red turns all seven parts
                // red, while MasterColour = #00000000 sends each part back to its own default,
                // making AmpDustCoverColour #ffc1c1c1.
                icon.AmpBorderColour = colour;
                icon.AmpDustCoverColour = colour;
                icon.CogsColour = colour;
                icon.AmpMuteButtonsColour = colour;
                icon.AmpScreenColour = colour;
                icon.AmpHandlesColour = colour;
                icon.AmpControlButtonsColour = colour;
            }
        }

        /// <summary>
        /// Dependency property underlying field
        /// </summary>
        public static readonly DependencyProperty MasterColourProperty =
          DependencyProperty.Register("MasterColour", typeof(Color), typeof(SetupIcon),
                                      new PropertyMetadata(new PropertyChangedCallback(OnMasterColourChanged)));

        #endregion Master Colour Propagation
        /// <summary>
        /// View MVVM properties bound up with the view's highlight controls
        /// </summary>
        public Color AmpBorderColour
        {
            get { return _ampBorderColour; }
            set
            {
                // #00000000 itself is never stored: it is swapped for this part's default, so that
                // exact value can't make the part transparent.
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbfbfbf");
                _ampBorderColour = value;
                // The event is raised on every set, even when the value is unchanged, so bound
                // elements re-read the value each time.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpBorderColour"));
            }
        }
        public Color AmpDustCoverColour
        {
            get { return _ampDustCoverColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffc1c1c1");
                _ampDustCoverColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpDustCoverColour"));
            }
        }
        public Color CogsColour
        {
            get { return _cogsColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _cogsColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CogsColour"));
            }
        }
        public Color AmpMuteButtonsColour
        {
            get { return _ampMuteButtonsColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _ampMuteButtonsColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpMuteButtonsColour"));
            }
        }
        public Color AmpScreenColour
        {
            get { return _ampScreenColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _ampScreenColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpScreenColour"));
            }
        }
        public Color AmpHandlesColour
        {
            get { return _ampHandlesColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _ampHandlesColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpHandlesColour"));
            }
        }
        public Color AmpControlButtonsColour
        {
            get { return _ampControlButtonsColour; }
            set
            {
                if (value == _nullColor) value = (Color)ColorConverter.ConvertFromString("#ffbebebe");
                _ampControlButtonsColour = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AmpControlButtonsColour"));
            }
        }

        public SetupIcon()
        {
            // InitializeComponent must come first: it fills Content with the XAML root, without
            // which the cast below yields null and no data context is set.
            InitializeComponent();
            // Bindings in the control's own XAML resolve against these properties. Bindings a
            // parent places on this control keep the parent's data context.
            var root = Content as FrameworkElement;
            if (root != null) root.DataContext = this;
        }
        /// <summary>
        /// Raises PropertyChanged for any property name; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
