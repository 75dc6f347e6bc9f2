/*
 * Contract for a group member that exposes delay, gain, mute state and frequency response
 * collections, and raises typed events when the delay, gain or mute changes.
 */
using System;
using System.Collections.Generic;
using Daltetia.Graphing.Services;

namespace Daltetia.Host.Infrastructure.Providers;

public interface IGroupContributor {
    event EventHandler<GroupDelayChangedEventArgs> DelayChanged;
    event EventHandler<GroupGainChangedEventArgs> GainChanged;
    event EventHandler<GroupMuteChangedEventArgs> MuteChanged;
    double DelayTime { get; }
    IEnumerable<FrequencyResponseCollection> FrequencyResponses { get; }
    double Gain { get; }
    bool IsMuted { get; }
}
