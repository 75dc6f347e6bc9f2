/*
 * Identifies a physical device by its unsigned device handle.
 */
namespace Daltetia.IO
{
    public interface IPhysicalDevice
    {
        uint DeviceHandle { get; }
    }
}
