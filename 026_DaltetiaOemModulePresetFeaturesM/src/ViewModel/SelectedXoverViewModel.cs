/*
 * Drives the crossover chart pane. The two Setup overloads, one for an output DSP and one for an
 * input DSP, copy that channel's XOver chart style and curves into bindable properties and then
 * show the chart. The EQ, all-channels, folder, library and all-libraries-removed events hide it.
 * Every subscription delivers on the UI thread, so the properties change there. Dispose removes
 * each subscription once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The crossover chart of the selected channel: an output channel's own crossover, or all
    /// crossovers of the preset through its input channel. Any other view hides it.
    /// </summary>
    [Export(typeof(SelectedXoverViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedXoverViewModel : BindableBase, IDisposable
    {
        private readonly IEventAggregator _eva;
        private DspViewModelBase _channel;
        private ChartStyleInfo _chartStyle;
        /// <summary>
        /// Holds whatever collection the chart's Curves returns when Show runs.
        /// </summary>
        private ObservableCollection<ResponseCurveBase> _curves;
        private bool _isVisible;
        private bool _isDisposed;

        [ImportingConstructor]
        internal SelectedXoverViewModel(IEventAggregator eventAggregator)
        {
            _eva = eventAggregator;
            // Setup is overloaded, and each event binds to the overload matching its payload type:
            // output or input DSP view model.
            _eva.GetEvent<ShowOutputChannelXOverEvent>().Subscribe(Setup, ThreadOption.UIThread);
            _eva.GetEvent<ShowInputAllXOversEvent>().Subscribe(Setup, ThreadOption.UIThread);
            // Hide<T> accepts any payload type, so one method serves events with different
            // payloads; the payload is ignored.
            _eva.GetEvent<ShowInputChannelEqEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<ShowOutputChannelEqEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<ShowAllChannelsEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(Hide, ThreadOption.UIThread);
        }

        public DspViewModelBase Channel
        {
            get => _channel;
            private set => SetProperty(ref _channel, value);
        }

        public ChartStyleInfo ChartStyle
        {
            get => _chartStyle;
            private set => SetProperty(ref _chartStyle, value);
        }

        public ObservableCollection<ResponseCurveBase> Curves
        {
            get => _curves;
            private set => SetProperty(ref _curves, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set => SetProperty(ref _isVisible, value);
        }

        private void Setup(OutputDspViewModel channel) => Show(channel);

        private void Setup(InputDspViewModel channel) => Show(channel);

        private void Show(DspViewModelBase channel)
        {
            // The chart is looked up first, so Channel, ChartStyle and Curves are all set from the
            // same chart.
            var chart = channel.Charts[ChartTypes.XOver];
            Channel = channel;
            ChartStyle = chart.ChartStyle;
            Curves = chart.Curves;
            // IsVisible is set last, so the chart becomes visible only after its style and curves
            // point at the new channel.
            IsVisible = true;
        }

        /// <summary>
        /// Hiding changes only IsVisible; the last channel, style and curves stay until the next
        /// Show replaces them.
        /// </summary>
        private void Hide() => IsVisible = false;

        private void Hide<T>(T payload) => Hide();

        public void Dispose()
        {
            if (_isDisposed) return;
            // Unsubscribe takes the same method groups as Subscribe, so each overload is removed
            // from the event whose payload type it matches.
            _eva.GetEvent<ShowOutputChannelXOverEvent>().Unsubscribe(Setup);
            _eva.GetEvent<ShowInputAllXOversEvent>().Unsubscribe(Setup);
            _eva.GetEvent<ShowInputChannelEqEvent>().Unsubscribe(Hide);
            _eva.GetEvent<ShowOutputChannelEqEvent>().Unsubscribe(Hide);
            _eva.GetEvent<ShowAllChannelsEvent>().Unsubscribe(Hide);
            _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Hide);
            _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(Hide);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Unsubscribe(Hide);
            _isDisposed = true;
        }
    }
}
