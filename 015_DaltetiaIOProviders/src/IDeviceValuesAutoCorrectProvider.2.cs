/*
 * Contract for parsing a device's values, taking the device itself.
 */
namespace Daltetia.IO.Providers
{
    interface IDeviceValuesAutoCorrectProvider
    {
        void Parse(IDevice connection);
    }
}
