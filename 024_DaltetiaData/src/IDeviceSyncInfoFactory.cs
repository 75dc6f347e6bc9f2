/*
 * Returns device layer sync info for a given model and interface number.
 */
namespace Daltetia.Data
{
	public interface IDeviceSyncInfoFactory
	{
		IDeviceLayerSyncInfo Fetch(int modelNumber, int interfaceNumber);
	}
}
