/*
 * Holds two lines of status text and an error flag for the installing screen. Each setter goes
 * through SetProperty, so PropertyChanged is raised only when the new value differs, and bindings
 * refresh only on real updates.
 */
using System.ComponentModel.Composition;
using Prism.Mvvm;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The progress screen shown while libraries are created or installed and no library exists yet.
    /// </summary>
    [Export(typeof(InstallingLibrarysInputViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class InstallingLibrarysInputViewModel : BindableBase
    {
        /// <summary>
        /// Both lines stay null until the owner writes them.
        /// </summary>
        private string _messageLine1;
        private string _messageLine2;
        private bool _isError;

        public string MessageLine1
        {
            get => _messageLine1;
            set => SetProperty(ref _messageLine1, value);
        }

        public string MessageLine2
        {
            get => _messageLine2;
            set => SetProperty(ref _messageLine2, value);
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }
    }
}
