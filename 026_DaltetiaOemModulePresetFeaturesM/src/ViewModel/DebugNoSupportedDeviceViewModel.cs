/*
 * An empty view model with no state and a constructor that does nothing.
 */
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    internal sealed class DebugNoSupportedDeviceViewModel
    {
        public DebugNoSupportedDeviceViewModel()
        {
        }
    }
}
