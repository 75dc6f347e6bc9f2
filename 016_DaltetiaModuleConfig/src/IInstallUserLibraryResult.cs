/*
 * Outcome of a user install: a status and the library provider, with no denial details.
 */
namespace Daltetia.ModuleConfig
{
    public interface IInstallUserLibraryResult
    {
        InstallLibraryResult Result { get; }
        IUserDriveModulePresetLibraryProvider Provider { get; }
    }
}
