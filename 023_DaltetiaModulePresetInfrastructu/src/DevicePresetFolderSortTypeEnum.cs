/*
 * Five orderings for a preset folder: unsorted, or by name or slot number, ascending or
 * descending.
 */
namespace Daltetia.ModulePreset.Infrastructure
{
    public enum DevicePresetFolderSortTypeEnum
    {
        Unsorted,
        NameAscending,
        NameDescending,
        SlotNumberAscending,
        SlotNumberDescending
    }
}
