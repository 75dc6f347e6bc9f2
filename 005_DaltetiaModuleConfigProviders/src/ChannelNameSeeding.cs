using Daltetia.Host.Infrastructure;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Tells whether a channel name read from a device preset is unset, that is blank or only
    /// the device's '\0' padding, so that DevicePresetFactory may seed it from a component name.
    /// </summary>
    internal static class ChannelNameSeeding
    {
        public static bool IsUnset(string name)
        {
            return RackFormatter.CleanEntityString(name).Length == 0;
        }
    }
}
