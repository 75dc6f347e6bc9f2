/*
 * Declares a discovery service. It has Start and Stop, with IsRunning and Started and Stopped
 * events; found and lost notifications; a read-only snapshot of discovered devices; connection
 * requests that return a bool per requested device; and Close by device handle.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
namespace Daltetia.IO
{
    public interface IDeviceDiscoveryService 
    {
        void     Start();
        void     Stop();
        Task<Dictionary<IDeviceInfo, bool>>   RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect);
        void     Close(uint deviceHandle);
        bool     IsRunning { get; }
        event    System.EventHandler<IDeviceDiscoveredInfo> DeviceFound;
        event    System.EventHandler<IDeviceDiscoveredInfo> DeviceLost;
        event    System.EventHandler<DeviceConnectedEventArgs> DeviceConnected;
        event    System.EventHandler Started;
        event    System.EventHandler Stopped;
        ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices();
    }
}
