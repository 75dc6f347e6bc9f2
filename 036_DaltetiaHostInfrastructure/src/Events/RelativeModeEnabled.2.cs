using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Indicates application mode change between relative or absolute
    /// </summary>
    public class RelativeModeEnabled : PubSubEvent<bool> { }
}
