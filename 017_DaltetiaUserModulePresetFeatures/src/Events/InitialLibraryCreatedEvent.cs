/*
 * Declares a Prism pub/sub event that carries no payload.
 */
using Prism.Events;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    internal sealed class InitialLibraryCreatedEvent : PubSubEvent
    {
    }
}
