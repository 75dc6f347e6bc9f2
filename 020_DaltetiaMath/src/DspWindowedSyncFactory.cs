/*
 * Maps each WindowedSincType value to a new window service; Kaiser gives plain windowed sinc and
 * KaiserNormalized gives coefficients scaled to sum to 1.
 */
using System;

namespace Daltetia.Math
{
    public enum WindowedSincType
    {
        Kaiser,
        KaiserNormalized
    }
    public static class DspWindowedSyncFactory
    {
        public static IDspWindowService Create(WindowedSincType type)
        {
            switch (type)
            {
                case WindowedSincType.Kaiser: return new KaiserWindowedSinc();
                case WindowedSincType.KaiserNormalized: return new NormalizedKaiserWindowedSinc();
                // Any value cast outside the two members ends here.
                default: throw new NotSupportedException();
            }
        }
    }
}
