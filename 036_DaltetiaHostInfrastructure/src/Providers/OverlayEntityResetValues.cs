/*
 * Constant reset defaults for overlay entities: zero gain and EQ gain, width 1, slope 12, unmuted.
 * Because they are const, callers copy the values at compile time, so changing one requires
 * rebuilding the dependent assemblies.
 */
namespace Daltetia.Host.Infrastructure.Providers;

public static class OverlayEntityResetValues {
    public const double Gain = 0;
    public const double EqGain = 0;
    public const double EqWidth = 1;
    public const double EqSlope = 12;
    public const bool Mute = false;
}
