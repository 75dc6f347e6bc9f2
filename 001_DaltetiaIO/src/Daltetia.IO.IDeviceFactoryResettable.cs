/*
 * Starts a factory reset and reports the outcome as a bool.
 */
namespace Daltetia.IO
{
    public interface IDeviceFactoryResettable
    {
        bool CommenceFactoryReset(); 
    }
}
