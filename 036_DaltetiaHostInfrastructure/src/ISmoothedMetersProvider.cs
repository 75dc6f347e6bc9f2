/*
 * Contract exposing minimum and maximum decay intervals alongside settable decay and peak-hold
 * decay intervals. It fetches a smoothed gain meter for either an input channel or an output DSP
 * model.
 */
namespace Daltetia.Host.Infrastructure;

using Daltetia.Data;

public interface ISmoothedMetersProvider
{
    int MinDecayInterval { get; }
    int MaxDecayInterval { get; }
    int DecayInterval { get; set; }
    int PeakHoldDecayInterval { get; set; }

    ISmoothedMeterLevel FetchGainMeter(IInputChannel channel);
    ISmoothedMeterLevel FetchGainMeter(IOutputDspModel dsp);
}
