using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public interface ISmoothedMeterLevel {
        /// <summary>
        /// The caller passes the timestamp, so level and peak are evaluated at the caller's time.
        /// </summary>
        double GetLevel(long timestamp);

        double GetPeak(long timestamp);
        bool IsMetering { get; }
    }

    public interface ISmoothedMetersProvider {
        ISmoothedMeterLevel FetchGainMeter(IInputChannel channel);
        ISmoothedMeterLevel FetchGainMeter(IOutputDspModel dsp);
    }
}
