/*
 * Holds scaling constants; outbound scalar bindings multiply values by LogDbScalingVal before
 * rounding.
 */
namespace Daltetia.Data
{
    public sealed class Consts
    {
        public const double LogDbScalingVal = 200.0;
        public const double LogDbScalingVal20 = 4000.0;
        public const double MinLogVal = 0.0000000064;
    }
}
