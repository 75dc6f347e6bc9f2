namespace Daltetia.Host.Infrastructure.Events;

using System;
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;

/// <summary>
/// Signals multiple OutputChannels are selected in the Explorer table.
/// </summary>
public sealed class MultiOutputChannelsSelectedEvent :
         PubSubEvent<IEnumerable<Tuple<DriveModule, IOutputDspModel, IRelativeDeadbandObserver<RelativeGainDeadband>>>>
{
}
