/*
 * Abstract base for a drive module's input row that keeps the DriveModule it is given and leaves
 * Name and LogicalName to subclasses.
 */
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using System.Collections.Generic;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    abstract class InputChannelViewModelBase : BindableBase
    {
        private readonly DriveModule _module;
        public abstract string Name { get; set; }
        public abstract string LogicalName { get; }

        public DriveModule Module => _module;
        public string Source { get => "TODO"; }
        public List<SourceChannelConfiguration> SourceChannels { get; set; }

        protected InputChannelViewModelBase(DriveModule module)
        {
            _module = module;
        }
    }
}
