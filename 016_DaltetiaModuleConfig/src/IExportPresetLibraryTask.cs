/*
 * Declares a whole-library export task set up with titles, a source library and a post-build
 * action.
 */
namespace Daltetia.ModuleConfig
{
    public interface IExportPresetLibraryTask
    {
        void Initialize(string title, string initialSummary, IDriveModulePresetLibraryConnection sourceLibrary, IExportPresetLibraryPostBuildProvider postBuildAction);
    }

}
