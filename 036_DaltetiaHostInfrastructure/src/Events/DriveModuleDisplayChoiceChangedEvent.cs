/*
 * Sealed Prism event whose payload is a DriveModuleDisplayChoice value.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class DriveModuleDisplayChoiceChangedEvent : PubSubEvent<DriveModuleDisplayChoice>
    {

    }
}
