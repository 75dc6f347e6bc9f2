/*
 * Declares the edit operations on device memory slots: moving a preset between slot indices,
 * overwriting a slot from a repository preset, and freeing a slot.
 */
namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    internal interface IDeviceMemoryEditOperations
    {
        void MovePreset(int source, int destination);

        void UpdateFromRepository(int slotIndex, Daltetia.UserModulePreset.Features.Module.ViewModel.PresetInfoViewModel repositoryPreset);

        /// <summary>
        /// Frees up the specified slot
        /// </summary>
        void ClearSlot(int slotIndex);
    }
}
