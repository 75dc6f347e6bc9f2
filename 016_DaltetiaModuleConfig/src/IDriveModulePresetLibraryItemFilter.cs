using System.Collections.Generic;

namespace Daltetia.ModuleConfig;

public interface IDriveModulePresetLibraryItemFilter
{
    /// <summary>
    /// Removes all presets, in the given manuscript, that are not contained by the given folder (or sub-folders).
    /// </summary>
    bool RemoveAllExcept(IPresetLibraryManuscript manuscript, Folder folder);
    /// <summary>
    /// Overload that takes a preset list instead of a folder.
    /// </summary>
    bool RemoveAllExcept(IPresetLibraryManuscript manuscript, List<DriveModulePresetInfo> presets);
}
