/*
 * Wraps an output DSP view model for display in the repository, exposing its channel as a
 * one-based title and passing on its name. It forwards the wrapped model's Name change
 * notifications until disposed, when the handler is removed.
 */
using Prism.Mvvm;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using System;
using System.ComponentModel;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    internal sealed class RepositoryOutputPresetViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// ChannelNo is zero-based, so channel 0 shows as "1"; changes to ChannelNo are not
        /// forwarded, only Name changes.
        /// </summary>
        public string Title => (_outputDspViewModel.ChannelNo + 1).ToString();

        public string Name => _outputDspViewModel.Name;

        private readonly OutputDspViewModel _outputDspViewModel;

        private bool _isDisposed;

        public RepositoryOutputPresetViewModel(OutputDspViewModel outputDspViewModel)
        {
            _outputDspViewModel = outputDspViewModel;
            _outputDspViewModel.PropertyChanged += OutputDspViewModel_PropertyChanged;
        }

        private void OutputDspViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OutputDspViewModel.Name))
            {
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The guard flag makes a second Dispose call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _outputDspViewModel.PropertyChanged -= OutputDspViewModel_PropertyChanged;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
