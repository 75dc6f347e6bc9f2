/*
 * Creates a bulk-update adapter from an archive for a destination device, with presets optionally
 * included.
 */
namespace Daltetia.IO
{
    public interface IDeviceBulkUpdateAdapterFactoryProvider
    {
        IDeviceBulkUpdateAdapter Create(IArchiveProvider archive, IDevice destinationDevice,bool includePresets);
    }
}
