/*
 * Toggles named flyouts and scales region views: its own ShowFlyoutCommand is registered into the
 * application's ShowFlyoutCommand, so executing that with a flyout name opens or closes the
 * matching view in the flyout region.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;
using Prism.Commands;
using Prism.Regions;

namespace Daltetia.Host.Infrastructure.Services
{
    [Export(typeof (IFlyoutService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FlyoutService : IFlyoutService
    {
        private readonly IRegionManager _regionManager;

        [ImportingConstructor]
        public FlyoutService(IApplicationCommands applicationCommands, IRegionManager regionManager)
        {
            _regionManager = regionManager;

            ShowFlyoutCommand = new DelegateCommand<string>(ShowFlyout, CanShowFlyout);

            applicationCommands
                .ShowFlyoutCommand
                .RegisterCommand(ShowFlyoutCommand);
        }

        public ICommand ShowFlyoutCommand { get; private set; }

        public void ShowFlyout(string flyoutName)
        {
            var region = _regionManager.Regions[RegionNames.FlyoutRegion];

            // The first view whose FlyoutName equals the argument, case-sensitively, is used; if
            // none matches or it is not a MahApps Flyout, nothing happens.
            var flyout = region?.Views
                .OfType<IFlyoutView>()
                .FirstOrDefault(v => v.FlyoutName.Equals(flyoutName)) as Flyout;

            if (flyout != null)
                flyout.IsOpen = !flyout.IsOpen;
        }

        public bool CanShowFlyout(string flyoutName)
        {
            // Always true, so this check never disables the command.
            return true;
        }

        public void ScaleFlyouts(ScaleTransform scaleTransform)
        {
            // Every FrameworkElement view in every region gets the transform, not only flyouts;
            // Distinct keeps a view shown in several regions from being visited twice.
            var flyouts = _regionManager.Regions
                .SelectMany(b => b.Views)
                .OfType<FrameworkElement>()
                .Distinct();

            foreach (var flyout in flyouts)
            {
                flyout.LayoutTransform = scaleTransform;
            }
        }
    }
}
