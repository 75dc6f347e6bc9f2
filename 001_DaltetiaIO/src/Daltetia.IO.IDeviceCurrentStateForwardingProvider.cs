/*
 * Forwards live state from a source device to a destination according to the options, and stops
 * forwarding for a given destination.
 */
namespace Daltetia.IO
{
    public interface IDeviceCurrentStateForwardingProvider 
    {
        void Forward(IDevice source, IDevice destination, DeviceCurrentStateForwardingOptions options);
        void StopForwarding(IDevice destination);
    }
}
