/*
 * Tries to open a library connection from a path, reporting success as a bool.
 */
namespace Daltetia.ModuleConfig
{
    public interface IDriveModulePresetLibraryConnectionFactoryProvider
    {
        bool TryOpen(string path, out IDriveModulePresetLibraryConnection connection);
    }
}
