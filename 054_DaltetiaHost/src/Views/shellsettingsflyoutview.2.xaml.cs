using System.ComponentModel.Composition;
using MahApps.Metro.Controls;
namespace Daltetia.Host.Views
{
    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.ViewModel;

    [Export(typeof(ShellSettingsFlyoutView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed partial class ShellSettingsFlyoutView : Flyout, IFlyoutView
    {
        /// <summary>
        /// The constructor is internal, so the instance comes from MEF with its view model already
        /// injected.
        /// </summary>
        [ImportingConstructor]
        internal ShellSettingsFlyoutView(ShellSettingsFlyoutViewModel context)
        {
            InitializeComponent();
            base.DataContext = context;
        }

        /// <summary>
        /// Identifies this flyout by the shared name constant, so lookups by name find it.
        /// </summary>
        public string FlyoutName => FlyoutNames.ShellSettingsFlyout;
    }
}
