using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    /// <summary>
    /// Event that is fired when the user attempts to go to a page
    /// that has no module selected or is not available (not selected)
    /// </summary>
    public sealed class NoDriveModuleSelectedEvent : PubSubEvent
    {

    }
}
