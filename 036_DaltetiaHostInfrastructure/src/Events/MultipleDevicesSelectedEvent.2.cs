namespace Daltetia.Host.Infrastructure.Events;

using System.Collections.Generic;
using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for when multiple devices are selected.
/// </summary>
public sealed class MultipleDevicesSelectedEvent : PubSubEvent<List<IDevice>>
{
}
