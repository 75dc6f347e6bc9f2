using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.IO;
using Daltetia.Tune.Charting;
using Daltetia.TuneDriveModule.Module.Resources;
using Daltetia.TuneDriveModule.Module.ViewModel;
using static Daltetia.Host.Infrastructure.IoC.SupportedModelTypes;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Factory for the view model showing that logging is not supported by the channel's device.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IOutputChannelLogViewModelsFactory))]
    [OutputChannelLogViewModelFactoryMetadata(1, 10, 8,
        // SystemA/B/X (and _OEM) are not declared in SupportedModelTypes; the Asc-architecture models stand in.
        Asc48, MAAsc48MII, Asc48MII, NSC24, NSC46, NSC48)]
    internal sealed class AscOutputChannelLogNotSupportedViewModelFactory :
        IOutputChannelLogViewModelsFactory
    {
        /// <summary>
        /// Lazy delays building the view model until Value is first read, and from then on every
        /// Create call on this factory hands back that same instance.
        /// </summary>
        private readonly Lazy<LogNotSupportedForChannelViewModel> _vm;


        /// <summary>
        /// Initializes a new instance of the <see cref="AscOutputChannelLogNotSupportedViewModelFactory"/> class.
        /// </summary>
        /// <param name="vm">The VM.</param>
        [ImportingConstructor]
        public AscOutputChannelLogNotSupportedViewModelFactory(Lazy<LogNotSupportedForChannelViewModel> vm)
        {
            _vm = vm;
        }


        /// <summary>
        /// Creates the viewmodels for the output channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>Viewmodel entry for the view.</returns>
        public IEnumerable<BindableBase> Create(IOutputDspModel channel)
        {
            // The explicit cast throws InvalidCastException when Device is not an IDevice. The
            // model name is written onto the shared instance, so each call overwrites the name an
            // earlier call set.
            _vm.Value.OemModelName = ((IDevice)channel.Device).DeviceInfo.OemModelName;
            return new BindableBase[] { _vm.Value };
        }

        /// <summary>
        /// Creates the viewmodel for the output of an aggregate.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>
        /// Viewmodel entry for the view.
        /// </returns>
        public IEnumerable<BindableBase> Create(DriveModule module)
        {
            // This is the same shared instance as in the channel overload, so the name from the
            // most recent call is the one shown.
            _vm.Value.OemModelName = module.SourceDevice.DeviceInfo.OemModelName;
            return new BindableBase[] { _vm.Value };
        }
    }
}
