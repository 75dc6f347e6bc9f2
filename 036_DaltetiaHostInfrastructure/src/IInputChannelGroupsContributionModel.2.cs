/*
 * Contract describing one input channel's part in groups: its delay, gain and mute state, whether
 * it contributes, and its summed frequency responses. Events signal when contribution starts, when
 * it is withdrawn, and when delay, gain or mute change.
 */
namespace Daltetia.Host.Infrastructure;

using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting.Providers;

public interface IInputChannelGroupsContributionModel
{
    IInputChannel Channel { get; }
    double DelayTime { get; }
    double Gain { get; }
    bool IsMuted { get; }
    bool IsContributing { get; }
    SummedFrequencyResponseCollection SummedResponses { get; }

    event EventHandler Contributing;
    event EventHandler<GroupDelayChangedEventArgs> DelayChanged;
    event EventHandler<GroupGainChangedEventArgs> GainChanged;
    event EventHandler<GroupMuteChangedEventArgs> MuteChanged;
    event EventHandler Withdrawn;
}
