/*
 * Describes a whole device as read-only lists of physical inputs, input channels, output DSPs,
 * presets and entities. It also carries interface info and identity values such as the device name
 * and rack location and position.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
	public interface IDeviceModelLayout
	{
		IInterfaceInfo InterfaceInfo { get; }
		IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels { get; }
		IReadOnlyList<IInputChannel> InputChannels { get; }
		IReadOnlyList<IOutputDspModel> OutputDsps { get; }
		IReadOnlyList<EntityBase> UncategorizedEntities { get; }
		IReadOnlyList<EntityBase> AllEntities { get; }
		IReadOnlyList<IDevicePreset> Presets { get; }
		DevName DeviceName { get; }
		DeviceIdRackLocation RackLocation { get; }
		DeviceIdRackPosition RackPosition { get; }
	}
}
