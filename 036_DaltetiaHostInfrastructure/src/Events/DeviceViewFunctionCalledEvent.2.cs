namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.Host.Infrastructure;

/// <summary>
/// Use to inform devices in the current view of an operation on the 
/// selected devices, or view as a whole.
/// </summary>
public sealed class DeviceViewFunctionCalledEvent : PubSubEvent<DeviceViewFunctions>
{
}
