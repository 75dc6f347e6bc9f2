/*
 * Contract for checking a device's info against support, obsolescence, legality and downgrade
 * rules.
 */
namespace Daltetia.IO.Providers
{
    interface IDeviceInterfacePolicy
    {
        /// <summary>
        /// When this returns true, requiredInterfaceNo holds the interface number to use.
        /// </summary>
        bool DowngradeRequired(IDeviceInfo info, out int requiredInterfaceNo);
        bool IsModelSupported(IDeviceInfo info);
        bool IsObsolete(IDeviceInfo info);
        bool IsLegal(IDeviceInfo info);
    }
}
