/*
 * Contract for an input channel's share in summed group responses. It exposes the channel with its
 * delay, gain, mute and contributing state, and it attaches to or detaches from a
 * SummedFrequencyResponseCollection given as an argument, while SummedResponses exposes one
 * collection as a property. Events named Contributing and Withdrawn carry plain EventArgs. Delay,
 * gain and mute changes arrive through typed events, so listeners can refresh summed curves
 * without polling.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting.Providers;

namespace Daltetia.Host.Infrastructure;

public interface IInputChannelGroupsContributionModel {
    IInputChannel Channel { get; }
    double DelayTime { get; }
    double Gain { get; }
    bool IsMuted { get; }
    bool IsContributing { get; }
    SummedFrequencyResponseCollection SummedResponses { get; }
    void Attach(SummedFrequencyResponseCollection responses);
    void Detach(SummedFrequencyResponseCollection responses);

    event EventHandler Contributing;
    event EventHandler<GroupDelayChangedEventArgs> DelayChanged;
    event EventHandler<GroupGainChangedEventArgs> GainChanged;
    event EventHandler<GroupMuteChangedEventArgs> MuteChanged;
    event EventHandler Withdrawn;
}
