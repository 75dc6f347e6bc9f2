/*
 * Declares one Parse operation over a device, whose parameter is named connection.
 */
namespace Daltetia.IO.Providers
{
    interface IDeviceValuesAutoCorrectProvider
    {
        void Parse(IDevice connection);
    }
}
