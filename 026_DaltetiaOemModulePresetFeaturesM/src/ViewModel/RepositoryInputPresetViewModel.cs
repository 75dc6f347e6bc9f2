/*
 * mirrors an input DSP channel's name for binding: Name reads the channel, and the channel's Name
 * changes are raised again on this object. Dispose removes the handler, so the channel no longer
 * holds a reference to this wrapper.
 */
using System;
using System.ComponentModel;
using Prism.Mvvm;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    internal sealed class RepositoryInputPresetViewModel : BindableBase, IDisposable
    {
        private readonly InputDspViewModel _inputDspChannel;
        private bool _isDisposed;
        public string Name => _inputDspChannel.Name;

        public RepositoryInputPresetViewModel(InputDspViewModel inputDspChannel)
        {
            _inputDspChannel = inputDspChannel;
            _inputDspChannel.PropertyChanged += InputDspChannel_PropertyChanged;
        }

        private void InputDspChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof(Name) yields "Name", which matches the channel property this wrapper mirrors,
            // so only that change is forwarded.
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
                    _inputDspChannel.PropertyChanged -= InputDspChannel_PropertyChanged;
                }

                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
