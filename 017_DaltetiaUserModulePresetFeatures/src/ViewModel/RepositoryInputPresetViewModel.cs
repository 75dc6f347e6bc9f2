using System;
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// A repository input channel viewmodel that is only a wrapper around an actual InputDspViewModel instance that is shared within repository. Aim of this is to prevent shared observable object changed when
    /// wired into other viewmodels.
    /// </summary>
    internal sealed class RepositoryInputPresetViewModel : BindableBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Shared with other repository views. This wrapper exposes only a read-only Name, so
        /// binding to it does not wire the shared object into other view models.
        /// </summary>
        private readonly Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel _inputDspChannel;
        private bool _isDisposed;
        #endregion Fields

        #region Ctor
        public RepositoryInputPresetViewModel(Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel inputDspChannel)
        {
            _inputDspChannel = inputDspChannel;
            // The shared instance holds a reference to this wrapper through the handler until
            // Dispose detaches it.
            _inputDspChannel.PropertyChanged += InputDspChannel_PropertyChanged;
        }
        #endregion Ctor

        #region Properties
        public string Name => _inputDspChannel.Name;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Forward name changes of the shared instance to this wrapper.
        /// </summary>
        private void InputDspChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Works because the wrapped property and this wrapper's property are both called Name.
            // Renaming either one silently stops the forwarding.
            if (e.PropertyName == nameof(Name))
            {
                RaisePropertyChanged(nameof(Name));
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Without this, the shared instance keeps notifying, and keeps alive, wrappers
                    // that are no longer used.
                    _inputDspChannel.PropertyChanged -= InputDspChannel_PropertyChanged;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}
