/*
 * Presents a direct-input drive module as an input channel whose logical name is fixed from the
 * module's input at construction and whose editable name starts as that input's description.
 */
using Daltetia.Data;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    internal sealed class DanteDirectInputChannelViewModel : InputChannelViewModelBase
    {
        private string _name;

        public DanteDirectInputChannelViewModel(Host.Infrastructure.DriveModule module)
            : base(module)
        {
            LogicalName = module.Input.LogicalName;
            // The cast throws if the module's input does not implement IDanteDirectInputModel, and
            // later edits to Name change only this field.
            _name = ((IDanteDirectInputModel)module.Input).Description;
        }

        public override string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public override string LogicalName { get; }
    }
}
