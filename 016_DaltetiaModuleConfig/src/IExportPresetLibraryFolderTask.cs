/*
 * Declares a task set up with titles, a target folder, a source library and a post-build action.
 */
namespace Daltetia.ModuleConfig
{
    public interface IExportPresetLibraryFolderTask
    {
        void Initialize(string title, string initialSummary, Folder targetNode, IDriveModulePresetLibraryConnection sourceLibrary, IExportPresetLibraryPostBuildProvider postBuildAction);
    }

}
