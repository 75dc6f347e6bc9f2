namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for one or more devices selected.
/// </summary>
public sealed class DeviceSelectedEvent : PubSubEvent<IDevice>
{
}
