namespace Daltetia.Host.Infrastructure.Events;

using System.Collections.Generic;
using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for when multiple Device Presets are selected.
/// </summary>
public sealed class MultiplePresetDevicesSelectedEvent : PubSubEvent<List<IDevice>>
{
}
