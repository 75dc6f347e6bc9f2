/*
 * Contract for two yes/no checks a caller runs against a device.
 */
using Daltetia.IO;

namespace Daltetia.Firmware.Update
{
    public interface IBootLoaderVersionValidator
    {
        bool HasMinimumFirmwareVersion(IDevice device);
        bool IsValid(IDevice device);
    }
}
