/*
 * Turns a virtual-device template into one or more device-creation requests. For each of
 * AddCountNow iterations, Execute bumps a per-model counter, builds a NewVirtualDeviceInfo named
 * "Model (n)", publishes it through the event aggregator and reports it to analytics. The export
 * is shared, so one instance per MEF container keeps numbering across calls.
 */
namespace Daltetia.Devices.Explorer.Module.Commands
{
    using Prism.Events;
    using Daltetia.Devices.Explorer.Module.Providers;
    using Daltetia.Host.Infrastructure.Events;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddOneVirtualDeviceCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Keyed by model name with the default case-sensitive comparer; entries are never removed,
        /// so numbers keep rising while the instance lives.
        /// </summary>
        private readonly Dictionary<string, Memo> _memoItems;

        [ImportingConstructor]
        public AddOneVirtualDeviceCommand(IEventAggregator eventAggregator)
        {
            _memoItems = new Dictionary<string, Memo>();

            _eventAggregator = eventAggregator;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Example: the first call for "X" returns a memo with Counter 1, and the next call returns
        /// the same memo with Counter 2.
        /// </summary>
        private Memo UpdateMemoInfo(string modelName)
        {
            if (_memoItems.TryGetValue(modelName, out var memo))
            {
                memo.Counter++;
            }
            else
            {
                memo = new Memo() { Counter = 1 };
                _memoItems.Add(modelName, memo);
            }

            return memo;
        }

        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException; a null parameter fails at
            // AddCountNow below.
            var deviceInfo = (VirtualDeviceInfoBase)parameter;

            // A zero or negative count publishes nothing and leaves the counters unchanged.
            for (var i = 0; i < deviceInfo.AddCountNow; i++)
            {
                var memo = UpdateMemoInfo(deviceInfo.ModelName);

                var newDeviceInfo = new NewVirtualDeviceInfo()
                {
                    OemBrandId = deviceInfo.BrandId,
                    OemBrandName = deviceInfo.OemName,
                    DeviceName = $"{deviceInfo.ModelName} ({memo.Counter})",
                    ModelNo = deviceInfo.ModelNumber,
                    InterfaceNo = deviceInfo.InterfaceNo,
                    OemModelName = deviceInfo.ModelName,
                    Architecture = deviceInfo.Architecture,
                    InputChannelCount = deviceInfo.InputChannelCount,
                    OutputChannelCount = deviceInfo.OutputChannelCount,
                    IsDanteInstalled = deviceInfo.IsDanteInstalled
                };

                _eventAggregator.GetEvent<CreateVirtualDeviceEvent>().Publish(newDeviceInfo);
                CountlyAnalytics.DeviceConnection.VirtualDeviceAdded(deviceInfo.ModelName, deviceInfo.ModelNumber, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);
            }
        }

        /// <summary>
        /// Never raised, which matches CanExecute always returning true.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        private sealed class Memo
        {
            public int Counter;
        }
    }
}
