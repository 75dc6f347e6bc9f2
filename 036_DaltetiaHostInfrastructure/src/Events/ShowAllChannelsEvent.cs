/*
 * Sealed Prism event that delivers one DriveModule to its subscribers.
 */
using Prism.Events;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class ShowAllChannelsEvent : PubSubEvent<DriveModule>
    {
    }
}
