/*
 * Exported as one shared instance, this view model registers itself with a cross-view busy
 * observer. On each published selection of several drive modules it reports itself busy and then
 * ready again through that observer.
 */
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Session;
using Daltetia.TuneDriveModule.Module.Providers;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export(typeof(MultipleDriveModuleViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MultipleDriveModuleViewModel : BindableBase
    {
        private readonly CrossViewModelReadyBusyObserver _busyIndicator;
        private readonly IEventAggregator _eva;

        [ImportingConstructor]
        public MultipleDriveModuleViewModel(
            IEventAggregator eventAggregator,
            CrossViewModelReadyBusyObserver busyIndicator
            ) : base()
        {
            _busyIndicator = busyIndicator;
            busyIndicator.Register(this);
            _eva = eventAggregator;
            // Subscribe takes a plain action, so the async lambda is not awaited by the publisher.
            // Publishing returns while Load may still be running.
            _eva.GetEvent<MultiDriveModulesSelectedEvent>().Subscribe(async e => await Load(e));
        }

        private async Task Load(IEnumerable<DriveModule> module)
        {
            _busyIndicator.ViewBusy(this);


            _busyIndicator.ViewReady(this);
        }
    }
}
