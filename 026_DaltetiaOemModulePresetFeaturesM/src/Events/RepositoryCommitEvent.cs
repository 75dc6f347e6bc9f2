/*
 * Prism aggregator event whose only payload is a bool flag.
 */
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class RepositoryCommitEvent : PubSubEvent<bool>
    {
    }
}
