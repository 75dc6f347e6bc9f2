/*
 * Reads a master preset library identified by an OEM id and an active flag: its folder tree,
 * current version, publications, and single presets fetched by integer id.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace Daltetia.ModuleConfig
{
    public interface IMasterDriveModulePresetLibraryProvider
    {
        string OemId { get; }
        bool IsActive { get; }
        RootFolder FetchFolderTree();
        string CurrentVersion { get; }
        IEnumerable<IPublicationInfo> Publications { get; }
        IDriveModuleLibraryPreset FetchById(int id);
    }
}
