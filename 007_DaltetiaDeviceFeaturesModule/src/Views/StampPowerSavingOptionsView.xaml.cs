using System.Windows.Controls;

namespace Daltetia.Device.Features.Module.Views
{
    /// <summary>
    /// Interaction logic for StampPowerSavingOptionsView.xaml
    /// </summary>
    public partial class StampPowerSavingOptionsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StampPowerSavingOptionsView"/> class.
        /// </summary>
        public StampPowerSavingOptionsView()
        {
            // Builds the layout from StampPowerSavingOptionsView.xaml; without this call the view
            // renders empty and named elements stay null.
            InitializeComponent();
        }
    }
}
