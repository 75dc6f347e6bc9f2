/*
 * Holds an open preset's input and output channels and derives IsChannelSelected from their
 * IsSelected flags. Assigning either channel property unhooks the old channels' PropertyChanged,
 * hooks the new ones and raises IsChannelSelected again. A channel's own IsSelected change raises
 * it too. DisposeOf tears the channels down once: it unhooks them, disposes the disposable points
 * of all their charts, then the charts' curves.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.ViewModel
{
    /// <summary>
    /// A library preset opened for editing: its channels, attachments and the trackers that report
    /// edits.
    /// </summary>
    public sealed class PresetViewModel : BindableBase
    {
        private readonly IProvisionalAttachmentsRecoveryProvider _attachmentsProvider;
        private InputDspViewModel _inputDspChannel;
        /// <summary>
        /// Starts as an empty list, and the setter maps null to empty, so Unhook, Any and DisposeOf
        /// never see null.
        /// </summary>
        private ReadOnlyCollection<OutputDspViewModel> _outputDspChannels = new List<OutputDspViewModel>().AsReadOnly();
        private bool _isAltered;
        private bool _isDisposed;

        public PresetViewModel(IProvisionalAttachmentsRecoveryProvider attachmentsProvider)
        {
            _attachmentsProvider = attachmentsProvider;
        }

        public string OemName { get; set; }
        public string OemId { get; set; }

        public IProvisionalDriveModuleLibraryPresetRecoveryProvider PresetRecoveryProvider { get; set; }

        public AttachmentsViewModel Attachments { get; set; }

        /// <summary>
        /// The library node of the preset, set by whoever opens it.
        /// </summary>
        public DriveModulePresetInfo Node { get; set; }

        public ReadOnlyCollection<INotifyPersistableSessionStateChanged> SessionStateChangedTrackers { get; set; }
        public ReadOnlyCollection<INotifyPersistableStateChanged> StateChangedTrackers { get; set; }

        public InputDspViewModel InputDspChannel
        {
            get => _inputDspChannel;
            set
            {
                // Unhooked before it is replaced, so a channel that has been swapped out no longer
                // raises IsChannelSelected here.
                Unhook(_inputDspChannel);
                _inputDspChannel = value;
                Hook(_inputDspChannel);
                RaisePropertyChanged();
                // IsChannelSelected depends on which input channel is held, so it is raised again
                // even when the new channel has the same selection state.
                RaisePropertyChanged(nameof(IsChannelSelected));
            }
        }

        public ReadOnlyCollection<OutputDspViewModel> OutputDspChannels
        {
            get => _outputDspChannels;
            set
            {
                // ToList copies the read-only list so ForEach can be used. Every old channel is
                // unhooked before the new list is hooked.
                _outputDspChannels.ToList().ForEach(Unhook);
                _outputDspChannels = value ?? new List<OutputDspViewModel>().AsReadOnly();
                _outputDspChannels.ToList().ForEach(Hook);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsChannelSelected));
            }
        }

        /// <summary>
        /// True while a single channel is shown; false means the all-channels view.
        /// </summary>
        public bool IsChannelSelected =>
            (_inputDspChannel?.IsSelected ?? false) || _outputDspChannels.Any(i => i.IsSelected);

        /// <summary>
        /// Set by owners; nothing in this class sets it.
        /// </summary>
        public bool IsAltered
        {
            get => _isAltered;
            set => SetProperty(ref _isAltered, value);
        }

        private void Hook(DspViewModelBase channel)
        {
            if (channel != null) channel.PropertyChanged += Channel_PropertyChanged;
        }

        private void Unhook(DspViewModelBase channel)
        {
            if (channel != null) channel.PropertyChanged -= Channel_PropertyChanged;
        }

        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected is relayed; other channel edits are not.
            if (e.PropertyName == nameof(DspViewModelBase.IsSelected))
                RaisePropertyChanged(nameof(IsChannelSelected));
        }

        /// <summary>
        /// Releases the curves of every chart and the parameter panels that follow them. The view
        /// model must not be used afterwards; a second call does nothing.
        /// </summary>
        public void DisposeOf()
        {
            if (_isDisposed) return;
            // The flag is set before the work, so a repeated call returns at once.
            _isDisposed = true;
            var channels = new List<DspViewModelBase>(_outputDspChannels);
            // For example, an input and two outputs give three channels, and all of them are
            // unhooked before any chart is touched.
            if (_inputDspChannel != null) channels.Insert(0, _inputDspChannel);
            channels.ForEach(Unhook);
            var charts = channels.SelectMany(c => c.Charts.Values).ToList();
            // Points are disposed before curves, so panels detach their handlers while the curves
            // still exist. Distinct keeps a point that appears in several charts from being
            // disposed twice, and OfType skips points that are not IDisposable.
            charts.SelectMany(c => c.Points).OfType<System.IDisposable>().Distinct().ToList().ForEach(i => i.Dispose());
            // Curves are disposed last. The channel properties are not cleared, so the view model
            // still holds the channels.
            charts.SelectMany(c => c.Curves).Distinct().ToList().ForEach(i => i.Dispose());
        }
    }
}
