/*
 * Describes read access to a master preset library: its folder tree, presets looked up by integer
 * id, and metadata for each publication.
 */
using System;
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.ModuleConfig
{
    public interface IMasterDriveModulePresetLibraryProvider
    {
        string OemId { get; }
        bool IsActive { get; }
        RootFolder FetchFolderTree();
        string CurrentVersion { get; }
        IDriveModuleLibraryPreset FetchById(int id);
        IEnumerable<IPublicationInfo> Publications { get; }
    }

    /// <summary>
    /// Every member here has a setter, unlike the provider members above, which are all read-only.
    /// </summary>
    public interface IPublicationInfo
    {
        string Version { get; set; }
        DateTime Date { get; set; }
        int PresetCount { get; set; }
        long Size { get; set; }
        string FilePath { get; set; }
    }
}
