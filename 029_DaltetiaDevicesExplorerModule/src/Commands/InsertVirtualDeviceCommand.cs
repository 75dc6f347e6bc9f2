using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Daltetia.Devices.Explorer.Module.Providers;
using Prism.Events;
using Daltetia.Host.Infrastructure.Events;

namespace Daltetia.Devices.Explorer.Module.Commands
{
    /// <summary>
    /// Command purpose: when clicked on a menu popup it will add new device to the Rack (the section for Virtual devices).
    /// For every requested device a NewRackedVirtualDeviceInfo is created and published through the IEventAggregator,
    /// so that other components (Module Rack) can create the UI component for it.
    /// A counter per model name is kept to give each new device a numbered name.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class InsertVirtualDeviceCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        
        /// <summary>
        /// Keyed by model name, so copies of the same model share one running counter for the
        /// lifetime of this shared instance; counters never reset or decrease.
        /// </summary>
        private readonly Dictionary<string, Memo> _memoItems;

        /// <summary>
        /// Constructor for the command
        /// </summary>
        /// <param name="eventAggregator">IEventAggregator instance - MEF implementation. Send to the constructor by Composition Container</param>
        [ImportingConstructor]
        public InsertVirtualDeviceCommand(IEventAggregator eventAggregator)
        {
            _memoItems = new Dictionary<string, Memo>();
            _eventAggregator = eventAggregator;
        }

        public bool CanExecute(object parameter)
        {
            //INFO: Currently no validation is performed when the command is executed
            return true;
        }

        /// <summary>
        /// First call for a model yields 1 and each later call increments, so three inserts of one
        /// model give 1, 2, 3.
        /// </summary>
        private Memo UpdateMemoInfo(string modelName)
        {
            Memo memo;
            if (!_memoItems.TryGetValue(modelName, out memo))
            {
                memo = new Memo
                {
                    Counter = 1
                };
                _memoItems.Add(modelName, memo);
            }
            else
            {
                memo.Counter++;
            }

            return memo;
        }

        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException unless the command parameter is a
            // VirtualDeviceInfoBase; a null parameter passes the cast and fails at the first
            // member access.
            var vInfo = (Providers.VirtualDeviceInfoBase)parameter;

            // AddCountNow of zero or less adds nothing and leaves the counter untouched.
            for (int i = 0; i < vInfo.AddCountNow; i++)
            {
                // The counter is advanced before the name is built, so a model's first device is
                // named "Model (1)", not "Model (0)".
                var memo = UpdateMemoInfo(vInfo.ModelName);

                //Generate info about the new device
                var newDevice = new NewRackedVirtualDeviceInfo
                {
                    OemBrandId = vInfo.BrandId,
                    OemBrandName = vInfo.OemName,
                    DeviceName = $"{vInfo.ModelName} ({memo.Counter})",
                    ModelNo = vInfo.ModelNumber,
                    InterfaceNo = vInfo.InterfaceNo,
                    OemModelName = vInfo.ModelName,
                    Architecture = vInfo.Architecture,
                    InputChannelCount = vInfo.InputChannelCount,
                    OutputChannelCount = vInfo.OutputChannelCount,
                    IsDanteInstalled = vInfo.IsDanteInstalled,
                    RackLocation = "00",
                    RackPosition = "00"
                };

                //Publish the new device so that the rack can create it
                _eventAggregator.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(newDevice);

                // Analytics are reported once per device, after its create event has been
                // published.
                CountlyAnalytics.DeviceConnection.VirtualDeviceAdded(vInfo.ModelName, vInfo.ModelNumber, vInfo.InterfaceNo, vInfo.IsDanteInstalled);
            }
        }

        /// <summary>
        /// Never raised, since CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        private sealed class Memo
        {
            public int Counter;
        }
    }
}
