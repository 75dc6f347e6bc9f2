/*
 * Two-valued selector between the default view and the commence-build view.
 */
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    public enum SelectedLibraryView
    {
        Default,
        CommenceBuild     // Commence Build View
    }
}
