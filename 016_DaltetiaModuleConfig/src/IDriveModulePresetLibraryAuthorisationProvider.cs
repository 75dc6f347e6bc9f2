/*
 * Decides whether a module may be inserted or updated, with a string reason as an out value.
 */
namespace Daltetia.ModuleConfig
{
    public interface IDriveModulePresetLibraryAuthorisationProvider
    {
        bool CanInsertOrUpdate(IDriveModule module, out string reason);
    }
}
