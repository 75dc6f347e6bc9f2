/*
 * Wraps a drive module whose input is a Dante direct input, reading its logical name and
 * description once at construction.
 */
using Daltetia.Host.Infrastructure;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel {
    sealed class DanteDirectInputChannelViewModel : InputChannelViewModelBase {
        string _name;
        public DanteDirectInputChannelViewModel(DriveModule module)
            : base(module) {
            LogicalName = module.Input.LogicalName;
            // The cast requires module.Input to implement IDanteDirectInputModel; otherwise
            // construction throws InvalidCastException.
            _name = ((Daltetia.Data.IDanteDirectInputModel)module.Input).Description;
        }
        public override string Name { get => _name; }
        public override string LogicalName { get; }
    }
}
