using System.ComponentModel.Composition;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// One drive module in the modules pane. Init must run before Subject is read.
    /// </summary>
    [Export(typeof(DriveModuleViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleViewModel : BindableBase
    {
        private DriveModule _subject;

        public DriveModule Subject
        {
            get => _subject;
            private set => SetProperty(ref _subject, value);
        }

        public void Init(DriveModule module)
        {
            Subject = module;
        }
    }
}
