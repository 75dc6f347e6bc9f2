/*
 * Holds the key names under which model, interface and channel numbers are stored in exception
 * data.
 */
namespace Daltetia.Device.Features.Module.Providers
{
    internal static class ExceptionDataKeys
    {
        internal const string ModelNumber = "ModelNumber";
        internal const string InterfaceNumber = "InterfaceNumber";
        internal const string ChannelNumber = "ChannelNumber";
    }
}
