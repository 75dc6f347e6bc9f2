/*
 * Adapts an OutputDspViewModel for display in the repository view. It exposes a one-based channel
 * title and the channel's name, and forwards the wrapped model's Name change notifications until
 * disposed.
 */
namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    using System;

    using Prism.Mvvm;

    using Daltetia.ModulePreset.Infrastructure.ViewModel;

    internal sealed class RepositoryOutputPresetViewModel : BindableBase, IDisposable
    {
        private readonly OutputDspViewModel _outputDspViewModel;

        /// <summary>
        /// ChannelNo is zero-based, so channel 0 shows as "1".
        /// </summary>
        public string Title => (this._outputDspViewModel.ChannelNo + 1).ToString();

        public string Name => this._outputDspViewModel.Name;

        public RepositoryOutputPresetViewModel(OutputDspViewModel outputDspViewModel)
        {
            this._outputDspViewModel = outputDspViewModel;
            this._outputDspViewModel.PropertyChanged += this.OutputDspViewModel_PropertyChanged;
        }

        private void OutputDspViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof(this.Name) is "Name", matching the wrapped model's property, so only name
            // changes are relayed; Title is not raised again.
            if (e.PropertyName == nameof(this.Name))
            {
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }
        private bool _isDisposed;

        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    // Detaching the handler means the wrapped model no longer holds a reference to
                    // this wrapper.
                    this._outputDspViewModel.PropertyChanged -= this.OutputDspViewModel_PropertyChanged;
                }
                this._isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
