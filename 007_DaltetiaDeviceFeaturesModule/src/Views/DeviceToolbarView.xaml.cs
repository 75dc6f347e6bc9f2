namespace Daltetia.Device.Features.Module.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DeviceToolbarView.xaml
    /// </summary>
	public partial class DeviceToolbarView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceToolbarView" /> class.
		/// </summary>
		public DeviceToolbarView()
		{
			// Loads the layout from DeviceToolbarView.xaml; named elements stay null until this
			// runs.
			InitializeComponent();
		}
	}
}
