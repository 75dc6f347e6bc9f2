/*
 * Declares a factory that builds a user preset library provider from a name.
 */
namespace Daltetia.ModuleConfig;

public interface ICreateUserDriveModulePresetLibraryProvider
{
    IUserDriveModulePresetLibraryProvider Create(string name);
}
