/*
 * Enumerations that name device-view bulk actions, discovery-service availability states, how a
 * drive module is labelled, and which parameter a drive-module quick view shows.
 */
namespace Daltetia.Host.Infrastructure
{
    public enum DeviceViewFunctions
    {
        Sort,
        SleepAll,
        WakeAll,
        MuteAll,
        UnmuteAll,
    }

    public enum DiscoveryServiceAvailability
    {
        Full,
        Partial,
        None,
        Starting,
    }

    public enum DriveModuleDisplayChoice
    {
        Name,
        IpAddress,
        Locate,
        Model,
    }

    public enum DriveModuleQuickView
    {
        Mute,
        Meter,
        Gain,
        Delay,
        Polarity,
        Eq,
        CrossOver,
        Impedance,
        Current,
    }
}
