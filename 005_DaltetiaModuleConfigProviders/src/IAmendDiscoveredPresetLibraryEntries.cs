/*
 * Lets callers add, insert at a position, and remove master and user library entries, with a
 * separate overload for each kind.
 */
namespace Daltetia.ModuleConfig.Providers
{
    public interface IAmendDiscoveredPresetLibraryEntries
    {
        void Add(IMasterDriveModulePresetLibraryProvider library);
        void Insert(int index, IMasterDriveModulePresetLibraryProvider library);
        void Add(IUserDriveModulePresetLibraryProvider library);
        void Insert(int index, IUserDriveModulePresetLibraryProvider library);
     
        void Remove(IMasterDriveModulePresetLibraryProvider library);
        void Remove(IUserDriveModulePresetLibraryProvider library);
    }
}
