/*
 * Pairs a folder with two counts, one of folders and one of presets.
 */
namespace Daltetia.ModuleConfig
{
    public interface IFolderCountsResult
    {
        Folder Folder { get; }
        int FolderCount { get; }
        int PresetCount { get; }
    }
}
