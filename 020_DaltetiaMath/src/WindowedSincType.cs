/*
 * Selects which kernel the factory builds: plain or sum-normalized Kaiser windowed sinc.
 */
namespace Daltetia.Math
{
    public enum WindowedSincType
    {
        Kaiser = 0,
        KaiserNormalized = 1,
    }
}
