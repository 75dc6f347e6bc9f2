/*
 * Prism event carrying a single bool flag to its subscribers.
 */
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class RepositoryCommitEvent : PubSubEvent<bool> { }
}
