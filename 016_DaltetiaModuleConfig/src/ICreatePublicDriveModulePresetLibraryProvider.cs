/*
 * Exposes one parameterless Create call that returns a string.
 */
namespace Daltetia.ModuleConfig
{
    public interface ICreatePublicDriveModulePresetLibraryProvider
    {
        string Create();
    }
}
