/*
 * Sealed Prism event whose payload is the GroupModel it concerns.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class GroupSelectedEvent : PubSubEvent<GroupModel>
    {

    }
}
