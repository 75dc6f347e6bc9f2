using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// A non-MEF version of the device supervisor provider that is used to prevent MEF from detecting
    /// multiple exports for IDeviceSupervisorProvider.
    /// <para>
    /// The multiple exports occur in the following manner:
    /// <list type="number">
    /// <item>
    /// <description>
    /// The DeviceSupervisorProvider has exports for both IDeviceSupervisorProvider and IDeviceSupervisorProviderInternal
    ///</description>
    ///</item>
    ///<item>
    ///<description>
    /// IDeviceSupervisorProviderInternal is derived from IDeviceSupervisorProvider.
    ///</description>
    ///</item>
    ///<item>
    ///<description>
    /// Variables attributed with a type of ImportMany with IDeviceSupervisorProviderInternal satisfy for
    /// both types resulting in <see cref="IEnumerable{ExportFactory}"/> returning
    /// two exports for <see cref="IDeviceSupervisorProviderInternal"/>, one for IDeviceSupervisorProviderInternal
    /// and one satisfying for IDeviceSupervisorProvider due to IDeviceSupervisorProviderInternal being derived
    /// from IDeviceSupervisorProvider.
    /// <para>
    /// This results in confusion in MEF regarding which export it should provide because it appears to
    /// have 2 of type IDeviceSupervisorProviderInternal.
    /// </para>
    ///</description>
    ///</item>
    ///</list>
    /// </para>
    /// </summary>
    internal sealed class DummyDeviceSupervisorProvider : IDeviceSupervisorProvider
    {
        /// <summary>
        /// Copy of the constructor list. The events are never raised and Start, Stop and Terminate
        /// do nothing.
        /// </summary>
        public List<IDevice> DevicesCopy { get; }

        public bool AnyDevices => DevicesCopy.Any();
        public event EventHandler<NewDeviceFoundEventArgs> NewDeviceFound;
        public event EventHandler<NewFallbackDeviceFoundEventArgs> NewFallbackDeviceFound;
        public event EventHandler<TerminateDeviceEventArgs> TerminateDevice;
        public event EventHandler<ConnectionRejectedEventArgs> ConnectionRejected;
        public event EventHandler<FirmwareUpdateRequiredEventArgs> FirmwareUpdateRequired;

        internal DummyDeviceSupervisorProvider(IReadOnlyList<IDevice> emptyList)
        {
            DevicesCopy = emptyList.ToList();
        }

        public void Start() { }
        public void Stop() { }
        public void Terminate(uint deviceHandle) { }
    }
}
