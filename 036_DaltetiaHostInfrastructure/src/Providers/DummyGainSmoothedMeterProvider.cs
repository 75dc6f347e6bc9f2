/*
 * Stands in when no meter is available: IsMetering is false and every level or peak reading is
 * NaN.
 */
using Daltetia.IO;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed partial class DummyGainSmoothedMeterProvider : ISmoothedMeterLevel
    {
        public bool IsMetering => false;

        public double GetLevel(long timestamp) => double.NaN;

        public double GetPeak(long timestamp) => double.NaN;
    }
}
