/*
 * Declares boolean checks on device info; DowngradeRequired also returns the required interface
 * number via an out parameter.
 */
namespace Daltetia.IO.Providers
{
    interface IDeviceInterfacePolicy
    {
        bool DowngradeRequired(IDeviceInfo info, out int requiredInterfaceNo);

        bool IsModelSupported(IDeviceInfo info);

        bool IsObsolete(IDeviceInfo info);

        bool IsLegal(IDeviceInfo info);
    }
}
