using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Occurs when the drive module display choice changes
    /// </summary>
    public sealed class DriveModuleDisplayChoiceChangedEvent : PubSubEvent<DriveModuleDisplayChoice>
    {
        
    }
}
