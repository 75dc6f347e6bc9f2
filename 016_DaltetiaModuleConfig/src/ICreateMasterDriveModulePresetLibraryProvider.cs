/*
 * Declares a factory that builds a master preset library provider from a name.
 */
namespace Daltetia.ModuleConfig;

public interface ICreateMasterDriveModulePresetLibraryProvider
{
    IMasterDriveModulePresetLibraryProvider Create(string name);
}
