/*
 * Closes the generic ListBoxMultiSelectBehavior over DeviceDriveModuleViewModel items, giving a
 * concrete class with a parameterless constructor.
 */
using Daltetia.Core.Behaviors;
using Daltetia.ModulePreset.Explorer.Module.ViewModel;

namespace Daltetia.ModulePreset.Explorer.Module
{
    internal sealed class ListBoxMultiSelectDriveModulesBehavior : ListBoxMultiSelectBehavior<DriveModuleViewModel>
    {
        public ListBoxMultiSelectDriveModulesBehavior() : base() { }
    }
}
