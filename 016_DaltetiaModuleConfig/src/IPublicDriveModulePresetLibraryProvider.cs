/*
 * Obsolete read contract for a public library: OEM id, name, folder tree and preset lookup by id;
 * any use causes a compiler warning.
 */
namespace Daltetia.ModuleConfig
{
    [System.Obsolete("Pending further analysis")]
    public interface IPublicDriveModulePresetLibraryProvider
    {
        string OemId { get; }
        string Name { get; }
        RootFolder FetchFolderTree();
        IDriveModuleLibraryPreset FetchById(int id);
    }
}
