/*
 * Checks a source archive against a destination device, returning an authorization result.
 */
namespace Daltetia.IO
{
    public interface IRestoreDeviceStateAuthorizationProvider
    {
        IRestoreDeviceStateAuthorizationResult Parse(IArchiveProvider sourceFile, IDevice destinationDevice);
    }
}
