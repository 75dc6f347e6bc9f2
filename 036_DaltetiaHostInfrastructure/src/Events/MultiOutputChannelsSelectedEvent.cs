/*
 * Sealed Prism event whose payload is a sequence of tuples, each holding a DriveModule, an
 * IOutputDspModel and a relative gain deadband observer.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MultiOutputChannelsSelectedEvent : PubSubEvent<IEnumerable<Tuple<DriveModule, IOutputDspModel, IRelativeDeadbandObserver<RelativeGainDeadband>>>>
    {
    }
}
