namespace Daltetia.Devices.Explorer.Module.Views
{
    using System.ComponentModel.Composition;

    using MahApps.Metro.Controls;

    using Daltetia.Devices.Explorer.Module.ViewModel;
    using Daltetia.Host.Infrastructure;

    /// <summary>
    /// The flyout that ShowVirtualDevicesFlyoutCommand opens by its name, listing the virtual
    /// devices that can be added.
    /// </summary>
    [Export(typeof(VirtualDevicesSelectorView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class VirtualDevicesSelectorView : Flyout, IFlyoutView
    {
        [ImportingConstructor]
        internal VirtualDevicesSelectorView(VirtualDeviceSelectionViewModel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }

        public string FlyoutName => FlyoutNames.VirtualDevicesSelectorFlyout;
    }
}
