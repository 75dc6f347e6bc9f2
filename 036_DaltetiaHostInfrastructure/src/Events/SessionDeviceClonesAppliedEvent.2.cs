namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Indicates the end of the device clone collection and application to devices.
/// </summary>
public class SessionDeviceClonesAppliedEvent : PubSubEvent
{
}
