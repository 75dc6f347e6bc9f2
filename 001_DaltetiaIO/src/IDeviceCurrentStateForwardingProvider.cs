/*
 * Forwards current state from a source to a destination device per options, and stops forwarding
 * per destination.
 */
namespace Daltetia.IO
{
    public interface IDeviceCurrentStateForwardingProvider
    {
        void Forward(IDevice source, IDevice destination, DeviceCurrentStateForwardingOptions options);

        void StopForwarding(IDevice destination);
    }
}
