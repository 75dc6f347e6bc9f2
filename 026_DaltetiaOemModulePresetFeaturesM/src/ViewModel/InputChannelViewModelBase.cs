using Prism.Mvvm;
using Daltetia.Host.Infrastructure;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The input channel of a drive module as the preset views show it.
    /// </summary>
    internal abstract class InputChannelViewModelBase : BindableBase
    {
        protected InputChannelViewModelBase(DriveModule module)
        {
            Module = module;
        }

        public DriveModule Module { get; }

        public abstract string Name { get; set; }

        public abstract string LogicalName { get; }
    }
}
