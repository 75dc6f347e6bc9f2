namespace Daltetia.Host.Infrastructure.Events;

using System;
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;

/// <summary>
/// Signals multiple InputChannels are selected in the Explorer table.
/// </summary>
public sealed class MultiInputChannelsSelectedEvent :
         PubSubEvent<IEnumerable<Tuple<IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>>>
{
}
