/*
 * Applies an adapter choice to a discovered device entry.
 */
namespace Daltetia.IO
{
    public interface IDeviceAdapterChoice
    {
        void ChooseAdapter(IDeviceDiscoveredInfo entry);
    }
}
