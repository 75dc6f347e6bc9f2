namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event bus token for notifing a new virtual device is to be created.
/// </summary>
public sealed class CreateVirtualDeviceEvent : PubSubEvent<NewVirtualDeviceInfo>
{
}
