/*
 * Says what the current selection holds: nothing, devices, or drive modules.
 */
namespace Daltetia.ModulePreset.Infrastructure
{
    public enum SelectionMode
    {
        None,
        Device,
        DriveModule
    }
}
