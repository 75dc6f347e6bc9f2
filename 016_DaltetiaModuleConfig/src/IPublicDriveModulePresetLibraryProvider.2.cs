/*
 * Gives read access to a named preset library's folder tree and to presets by integer id.
 */
using System;

namespace Daltetia.ModuleConfig
{
    [Obsolete("Pending further analysis")]
    public interface IPublicDriveModulePresetLibraryProvider
    {
        string OemId { get; }
        string Name { get; }
        RootFolder FetchFolderTree();
        IDriveModuleLibraryPreset FetchById(int id);
    }
}
