/*
 * Base for the input side of a drive module view model: it keeps the module passed to its
 * constructor and leaves the editable Name and the fixed LogicalName to subclasses. SourceChannels
 * is a settable list that this class never fills.
 */
#region

using System.Collections.Generic;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Host.Infrastructure;

#endregion

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal abstract class InputChannelViewModelBase : BindableBase
    {
        private readonly DriveModule _module;
        public abstract string Name { get; set; }
        public abstract string LogicalName { get; }

        public DriveModule Module => _module;
        public string Source => "TODO";
        public List<SourceChannelConfiguration> SourceChannels { get; set; }

        protected InputChannelViewModelBase(DriveModule module)
        {
            _module = module;
        }
    }
}
