/*
 * Describes a drag-over policy by the source and destination types it pairs.
 */
using System;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IDragOverPolicyMetadata
    {
        Type SourceType { get; }
        Type DestinationType { get; }
    }
}
