namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for notifing a virtual device is to be removed.
/// </summary>
public sealed class RemoveVirtualDeviceEvent : PubSubEvent<IDevice>
{
}
