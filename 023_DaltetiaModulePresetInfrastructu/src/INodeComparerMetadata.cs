/*
 * Tags a node comparer with the folder sort order it implements.
 */
namespace Daltetia.ModulePreset.Infrastructure
{
    public interface INodeComparerMetadata
    {
        DevicePresetFolderSortTypeEnum Sort { get; }
    }
}
