/*
 * Edit operations on device memory slots: move a preset between indices, fill a slot from a
 * repository preset, or clear a slot.
 */
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    internal interface IDeviceMemoryEditOperations
    {
        void MovePreset(int source, int destination);
        void UpdateFromRepository(int slotIndex, PresetInfoViewModel repositoryPreset);
        void ClearSlot(int slotIndex);
    }
}
