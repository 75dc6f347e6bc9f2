/*
 * Immutable disconnect details: a reason text and a uint device handle. The class does not derive
 * from EventArgs, yet it is used as the EventHandler argument in IConnection and IDevice.
 */
namespace Daltetia.IO
{
    public sealed class  DeviceDisconnectedEventArgs
    {
        public DeviceDisconnectedEventArgs(string reason, uint deviceHandle)
        {
            Reason = reason;
            DeviceHandle = deviceHandle;
        }

        public string Reason { get; }

        public uint DeviceHandle { get; }
    }
}
