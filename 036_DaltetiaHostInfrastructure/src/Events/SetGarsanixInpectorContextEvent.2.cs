namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;
using Daltetia.IO;

/// <summary>
/// Event bus token for delivery of a target <see cref="IDevice"/> for the OpenBeyond Control module manager/inspector.
/// For example, the device is delivered when selecting a device from the library.
/// </summary>
/// <remarks>Part of the key-vaule mechanism used to pick a target device for the data inspector.</remarks>
public sealed class SetGarsanixInpectorContextEvent : PubSubEvent<IDevice>
{
}
