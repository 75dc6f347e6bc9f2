/*
 * Constant reset values for overlay settings: zero gain and EQ gain, EQ width one, EQ slope
 * twelve, and unmuted.
 */
namespace Daltetia.Host.Infrastructure.Providers
{
    public static class OverlayEntityResetValues
    {
        public const double Gain = 0;
        public const double EqGain = 0;
        public const double EqWidth = 1;
        public const double EqSlope = 12;
        public const bool Mute = false;
    }
}
