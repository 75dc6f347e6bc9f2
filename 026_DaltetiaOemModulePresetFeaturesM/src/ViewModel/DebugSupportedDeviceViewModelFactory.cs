/*
 * Builds debug device rows for one OEM brand. The constructor loads the brand infos and the
 * interface infos once. Create then pairs each supported model of the chosen brand with every
 * interface whose model number matches. All rows share one command. When run with a row as its
 * parameter, that command publishes a request through the event aggregator to create a virtual
 * device in the rack.
 */
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(DebugSupportedDeviceViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DebugSupportedDeviceViewModelFactory
    {
        private readonly CreateVirtualDeviceCommand _command;
        private readonly IEnumerable<IOemInfo> _oemInfos;
        private readonly IEnumerable<IInterfaceInfo> _interfaces;


        [ImportingConstructor]
        public DebugSupportedDeviceViewModelFactory(IOemBrandingInfoProvider brandingProvider, ExportFactory<IDeviceModelFactory> deviceModelFactory, IEventAggregator eva)
        {
            _command = new CreateVirtualDeviceCommand(eva);
            _oemInfos = brandingProvider.Fetch();

            // The device model factory export is created only to read the interface list and is
            // disposed as soon as the using block ends.
            using (var connFactory = deviceModelFactory.CreateExport())
            {
                _interfaces = connFactory.Value.FetchAllInterfaceInfo();
            }
        }

        public List<DebugSupportedDeviceViewModel> Create(string oemId)
        {
            // A null or unknown oemId matches no brand, so Create returns an empty list rather
            // than null.
            var selectedOem = _oemInfos.FirstOrDefault(i => i.Id == oemId);

            var res = new List<DebugSupportedDeviceViewModel>();
            if (selectedOem == null) return res;

            foreach (var model in selectedOem.SupportedModels)
            {
                // One model can produce several rows. For example, a model number listed with
                // interfaces 1 and 2 yields two rows that differ only in InterfaceNumber.
                var infos = _interfaces.Where(i => i.ModelNumber == model.ModelNumber);
                foreach (var info in infos)
                {
                    res.Add(new DebugSupportedDeviceViewModel(selectedOem, model, info.InterfaceNumber, _command));
                }
            }

            return res;
        }



        internal sealed class CreateVirtualDeviceCommand : ICommand
        {
            private readonly IEventAggregator _eventAggregator;

            public CreateVirtualDeviceCommand(IEventAggregator eva)
            {
                _eventAggregator = eva;
            }

            /// <summary>
            /// CanExecute always returns true, so this event is never raised.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public async void Execute(object parameter)
            {
                // The parameter must be a DebugSupportedDeviceViewModel. Any other type throws
                // InvalidCastException, and a null fails on the first member access below.
                var item = (DebugSupportedDeviceViewModel)parameter;



                // DeviceName falls back to an empty string when the model has no name, while
                // OemModelName keeps the null. Rack location and position are fixed at "00".
                var payload = new NewRackedVirtualDeviceInfo()
                {
                    OemBrandId = item.OemInfo.Id,
                    OemBrandName = item.OemInfo.OemName,
                    DeviceName = item.Model.ModelName ?? "",
                    ModelNo = item.Model.ModelNumber,
                    InterfaceNo = item.InterfaceNumber,
                    OemModelName = item.Model.ModelName,
                    Architecture = item.Model.Architecture,
                    InputChannelCount = item.Model.Inputs,
                    OutputChannelCount = item.Model.Outputs,
                    IsDanteInstalled = item.IsDanteInstalled,
                    RackLocation = "00",
                    RackPosition = "00"
                };

                _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(payload);


            }
        }
    }

}
