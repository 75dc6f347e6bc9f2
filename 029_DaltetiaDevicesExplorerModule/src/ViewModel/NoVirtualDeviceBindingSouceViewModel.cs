/*
 * Declares an empty class that holds no state and does no work.
 */
namespace Daltetia.Devices.Explorer.Module.ViewModel { 
    internal sealed class NoVirtualDeviceBindingSouceViewModel {
        public NoVirtualDeviceBindingSouceViewModel() {
        }
    }
}
