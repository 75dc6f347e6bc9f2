/*
 * Sealed Prism event whose payload is a sequence of tuples, each pairing an IInputChannel with its
 * relative gain deadband observer.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Daltetia.Data;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class MultiInputChannelsSelectedEvent : PubSubEvent<IEnumerable<Tuple<IInputChannel, IRelativeDeadbandObserver<RelativeGainDeadband>>>>
    {
    }
}
