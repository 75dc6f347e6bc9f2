/*
 * Quick view modes for drive modules, from mute through current.
 */
namespace Daltetia.Host.Infrastructure;

public enum DriveModuleQuickView
{
    Mute = 0,
    Meter = 1,
    Gain = 2,
    Delay = 3,
    Polarity = 4,
    Eq = 5,
    CrossOver = 6,
    Impedance = 7,
    Current = 8,
}
