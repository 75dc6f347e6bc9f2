/*
 * Starts a device factory reset and returns whether it was commenced.
 */
namespace Daltetia.IO
{
    public interface IDeviceFactoryResettable
    {
        bool CommenceFactoryReset();
    }
}
