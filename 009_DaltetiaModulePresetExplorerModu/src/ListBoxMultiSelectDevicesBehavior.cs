/*
 * Closes the generic ListBoxMultiSelectBehavior over DeviceViewModelBase items as a concrete,
 * non-generic class with a parameterless constructor.
 */
using Daltetia.Core.Behaviors;
using Daltetia.ModulePreset.Explorer.Module.ViewModel;

namespace Daltetia.ModulePreset.Explorer.Module
{
    internal sealed class ListBoxMultiSelectDevicesBehavior : ListBoxMultiSelectBehavior<DeviceViewModelBase>
    {
        public ListBoxMultiSelectDevicesBehavior() : base() { }
    }
}
