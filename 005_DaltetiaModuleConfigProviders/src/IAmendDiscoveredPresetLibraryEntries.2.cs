/*
 * Declares add, insert-at-index and remove operations, each overloaded for master and for user
 * preset library providers, over a collection of library entries.
 */
namespace Daltetia.ModuleConfig.Providers
{
    internal interface IAmendDiscoveredPresetLibraryEntries
    {
        void Add(IMasterDriveModulePresetLibraryProvider library);

        void Insert(int index, IMasterDriveModulePresetLibraryProvider library);


        void Add(IUserDriveModulePresetLibraryProvider library);

        void Insert(int index, IUserDriveModulePresetLibraryProvider library);


        void Remove(IMasterDriveModulePresetLibraryProvider library);

        void Remove(IUserDriveModulePresetLibraryProvider library);
    }
}
