/*
 * Defines three preset library states: unstarted, locating and completed.
 */
namespace Daltetia.ModuleConfig
{
    public enum DriveModulePresetLibraryState
    {
        Unstarted,
        Locating,
        Completed
    }
}
