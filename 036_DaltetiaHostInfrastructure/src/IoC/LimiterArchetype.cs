/*
 * Enumerates five limiter kinds, numbered in order from zero.
 */
namespace Daltetia.Host.Infrastructure.IoC
{
    public enum LimiterArchetype { Xmax, Vx, Tmax, AscAmpGain, AscVx }
}
