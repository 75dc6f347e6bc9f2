/*
 * Sealed Prism event whose payload is a GroupModel instance.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class UnlockGroupEvent : PubSubEvent<GroupModel>
    {

    }
}
