/*
 * Contract for building an IDevice from a connection and interface number, with or without sync.
 */
namespace Daltetia.IO
{
    public interface IDeviceFactory
    {
        IDevice Create(IConnection connection, int interfaceNumber);
        IDevice CreateWithoutSync(IConnection connection, int interfaceNumber);
        /// <summary>
        /// Takes a downgraded interface number instead of the normal one.
        /// </summary>
        IDevice CreateFallbackDevice(IConnection connection, int downgradedInterfaceNo);
    }
}
