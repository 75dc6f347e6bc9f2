using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Occurs when a preset library export notification is published
    /// </summary>
    public sealed class PresetLibraryExportNotificationEvent
        : PubSubEvent<PresetLibraryExportNotificationInfo>
    {
    }
}
