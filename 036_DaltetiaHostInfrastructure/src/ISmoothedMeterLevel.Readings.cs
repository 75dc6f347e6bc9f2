using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    // The events of ISmoothedMeterLevel stand in ISmoothedMeterLevel.cs.
    public partial interface ISmoothedMeterLevel {
        /// <summary>
        /// The caller passes the timestamp, so level and peak are evaluated at the caller's time.
        /// </summary>
        double GetLevel(long timestamp);

        double GetPeak(long timestamp);
        bool IsMetering { get; }
    }

    // ISmoothedMetersProvider is built from ISmoothedMetersProvider.cs (the fuller copy).
}
