/*
 * Prism aggregator event carrying one bool, whose meaning its publishers and subscribers share.
 */
using Prism.Events;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class RepositoryCommitEvent : PubSubEvent<bool>
    {
    }
}
