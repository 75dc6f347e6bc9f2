/*
 * Shows a module's Dante direct input as an input channel. The logical name is read once from the
 * module's input. The editable name starts as that input's description.
 */
using Daltetia.Host.Infrastructure;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    internal sealed class DanteDirectInputChannelViewModel : InputChannelViewModelBase
    {
        private string _name;

        public DanteDirectInputChannelViewModel(DriveModule module) : base(module)
        {
            LogicalName = module.Input.LogicalName;
            // The cast throws InvalidCastException when the module's input does not implement
            // IDanteDirectInputModel.
            _name = ((Daltetia.Data.IDanteDirectInputModel)module.Input).Description;
        }

        public override string Name
        {
            get => _name;
            // Setting the name changes only the local field. The input model's Description is left
            // as it was.
            set => _name = value;
        }

        public override string LogicalName
        {
            get;
        }

    }
}
