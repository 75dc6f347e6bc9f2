/*
 * Immutable disconnect notice pairing a reason text with the disconnected device's handle.
 */
namespace Daltetia.IO
{
    public sealed class DeviceDisconnectedEventArgs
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
