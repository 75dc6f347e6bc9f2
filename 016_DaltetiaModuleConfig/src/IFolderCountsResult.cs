/*
 * Result of counting: the Folder that was counted plus its folder and preset totals.
 */
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    public interface IFolderCountsResult
    {
        Folder Folder { get; }
        int FolderCount { get; }
        int PresetCount { get; }
    }
}
