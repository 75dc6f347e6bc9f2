/*
 * Holds the DSP view model for the currently selected drive module channel. Input-style events
 * build it through the input factory. Output-style events pick an output factory export by
 * interface number, model and Dante flag, create the view model on a worker task, then release the
 * export. _selectedModule is shared state: output events need it set by an earlier selection, and
 * a no-selection event clears it along with SelectedDsp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.TuneDriveModule.Module.Providers;
using Daltetia.Data;
using System.Windows;
using Daltetia.Host.Infrastructure.IoC;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    [Export(typeof (SelectedDriveModuleChannelViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedDriveModuleChannelViewModel : BindableBase
    {
        private DriveModule _selectedModule;
        private readonly IEventAggregator _eventAggregator;
        private readonly IEnumerable<ExportFactory<IOutputDspViewModelFactory, IExportDeviceFeatureMetadata>> _outputDspVmFactories;
        private readonly InputDspViewModelFactory _inputDspFactory;

        [ImportingConstructor]
        public SelectedDriveModuleChannelViewModel(IEventAggregator eva,
            [ImportMany] IEnumerable<ExportFactory<IOutputDspViewModelFactory, IExportDeviceFeatureMetadata>> outputDspVmFactories,
            InputDspViewModelFactory inputDspFactory)
        {
            _inputDspFactory = inputDspFactory;
            _eventAggregator = eva;
            _outputDspVmFactories = outputDspVmFactories;
            // No thread option is given, so handlers run on Prism's default publisher thread;
            // Clear marshals to the UI dispatcher itself.
            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>()
                .Subscribe(() => Clear());
            eva.GetEvent<ShowAllChannelsEvent>()
                .Subscribe(async model => await InitializeForInputChannel(model));
            eva.GetEvent<InputChannelSelectedEvent>()
                .Subscribe(async channel => await InitializeForInputChannel(channel.Module));
            eva.GetEvent<OutputChannelSelectedEvent>()
                .Subscribe(async channel =>
                {
                    _selectedModule = channel.Module;
                    await InitializeForOutputChannel(channel.Channel);
                });
            eva.GetEvent<Events.ChannelStripShowInputEqEvent>()
                .Subscribe(async model => await InitializeForInputChannel(model));
            eva.GetEvent<Events.ChannelStripShowAllXoverCurvesEvent>()
                .Subscribe(async model => await InitializeForInputChannel(model));
            eva.GetEvent<Events.ChannelStripShowAllLogsEvent>()
                .Subscribe(async model => await InitializeForInputChannel(model));
            eva.GetEvent<Events.ChannelStripShowOutputEqEvent>()
                .Subscribe(async channel => await InitializeForOutputChannel(channel));
            eva.GetEvent<Events.ChannelStripShowOutputXoverEvent>()
                .Subscribe(async channel => await InitializeForOutputChannel(channel));
            eva.GetEvent<Events.ChannelStripShowLogsEvent>()
                .Subscribe(async channel => await InitializeForOutputChannel(channel));
        }

        private void Clear()
        {
            // Invokes synchronously on the UI dispatcher and does nothing when no Application or
            // dispatcher exists.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                if (_selectedModule != null)
                {
                    SelectedDsp = null;
                    _selectedModule = null;
                }
                SelectedDsp = null;
            });
        }

        private DspChannelViewModelBase _selectedDsp;
        public DspChannelViewModelBase SelectedDsp
        {
             get => _selectedDsp;
             private set => SetProperty(ref _selectedDsp, value);
        }

        /// <summary>
        /// These flags raise no change notification; they are set before SelectedDsp so listeners
        /// of its change read the new values.
        /// </summary>
        public bool IsInputChannel { get; private set; }

        public bool IsOutputChannel { get; private set; }

        private async Task InitializeForInputChannel(DriveModule module)
        {
            _selectedModule = module;
            IsInputChannel  = true;
            IsOutputChannel = false;
            // Create runs on a thread-pool task, and SelectedDsp is assigned once that task
            // completes.
            SelectedDsp = await Task.Factory.StartNew(() => _inputDspFactory.Create(module));
        }

        private async Task InitializeForOutputChannel(IOutputDspModel channel)
        {
            // Requires _selectedModule to be set already. The Dante flag picks the mask tested
            // against DanteSupport: 0x05 or 0x03. A DanteSupport of 4 matches only with Dante, 2
            // only without, 1 in both.
            var interfaceNumber = _selectedModule.SourceDevice.DeviceInfo.IsDanteInstalled ? 0x05 : 0x03;
            var deviceInfo      = _selectedModule.SourceDevice.DeviceInfo;
            var winChannelInfo = deviceInfo;

            var selectedInterfaceVersion = winChannelInfo.InterfaceNo;
            var selectedModelType = (Host.Infrastructure.IoC.SupportedModelTypes)winChannelInfo.ModelNo;
            var binaryOemId = deviceInfo.OemBrandId;

            // First match wins: inclusive interface range, any shared Dante bit and a listed
            // model; no match throws with model, interface, mask and OEM id.
            var factory = _outputDspVmFactories.FirstOrDefault(
                i => selectedInterfaceVersion >= i.Metadata.MinInterfaceNo &&
                     selectedInterfaceVersion <= i.Metadata.MaxInterfaceNo &&
                     ((int)i.Metadata.DanteSupport & interfaceNumber) != 0 &&
                     i.Metadata.SupportedModels.Contains(selectedModelType)
                     );
            if (factory == null)
                throw new Exception($"No output DSP factory found for {selectedModelType} {selectedInterfaceVersion} {interfaceNumber} {binaryOemId}");
            // The lifetime context is disposed only after the awaited Create finishes, and the
            // created view model outlives it in SelectedDsp.
            using (var vmFactory = factory.CreateExport())
            {
                IsInputChannel  = false;
                IsOutputChannel = true;
                SelectedDsp = await Task.Factory.StartNew(() => vmFactory.Value.Create(channel, binaryOemId));
            }
        }
    }
}
