/*
 * Shows a Dante direct input as an input channel named by the input's description, which is read
 * once at construction; renaming is refused.
 */
namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    using System;

    using Daltetia.Host.Infrastructure;

    internal sealed class DanteDirectInputChannelViewModel : InputChannelViewModelBase
    {
        string _name;

        public DanteDirectInputChannelViewModel(DriveModule module) : base(module)
        {
            this.LogicalName = module.Input.LogicalName;
            // The cast throws InvalidCastException when the module's input is not a Dante direct
            // input model.
            this._name = ((Daltetia.Data.IDanteDirectInputModel)module.Input).Description;
        }

        public override string Name { get => this._name; set => throw new NotSupportedException(); }
        public override string LogicalName { get; }
    }
}
