using System.ComponentModel.Composition;
using System.Windows.Controls;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Views
{
    /// <summary>
    /// Shown in "tune.drive.module.nowt.selected" while the graphing area has no chart.
    /// </summary>
    [Export(ViewNames.NothingSelected)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class NothingSelectedView : UserControl
    {
        [ImportingConstructor]
        internal NothingSelectedView(EqViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
