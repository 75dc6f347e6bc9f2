/*
 * Controls the shared EQ chart panel, which shows the response curves and points of the most
 * recently selected input or output channel. Prism events that show a channel's EQ load that
 * channel's EQ chart data into the bindable properties. A set of other navigation events hides the
 * panel. Visibility requires an active EQ request (_show) together with no module selection and no
 * pinned device memory, and it is recomputed whenever either selection state raises
 * SelectionChanged. Dispose detaches the same subscriptions and handlers that the constructor
 * attaches.
 */
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.ModulePreset.Infrastructure.Events;
using Daltetia.ModuleConfig;
using ShowAllChannelsEvent = Daltetia.OemModulePreset.Features.Module.Events.ShowAllChannelsEvent;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    [Export(typeof(SelectedEqViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedEqViewModel : BindableBase, IDisposable
    {
        #region fileds
        /// <summary>
        /// Event aggregator kept so Dispose can unsubscribe from the same events.
        /// </summary>
        private readonly IEventAggregator _eva;

        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;

        private DspViewModelBase _selectedChannel;
        private bool _isVisible;
        /// <summary>
        /// Set by Setup and cleared by Hide; records that an EQ view was requested even while
        /// selection state keeps the panel hidden.
        /// </summary>
        private bool _show;
        ObservableCollection<ResponseCurveBase> _curves;
        ChartStyleInfo _chartSyle;
        /// <summary>
        /// Points are shown by default.
        /// </summary>
        bool _isShowPoints = true;
        ObservableCollection<BindableBase> _points;
        #endregion

        #region constructor

        [ImportingConstructor]
        internal SelectedEqViewModel(IEventAggregator eventAggregator, IDeviceModuleSelectionState deviceModuleSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState)
        {
            ToggleAllPassFilterCommand = new DelegateCommand<OutputBellResponseCurveParamViewModel>(ToggleAllPassFilter);

            this._eva = eventAggregator;
            this._deviceModuleSelectionState = deviceModuleSelectionState;
            this._pinnedDeviceMemoryState = pinnedDeviceMemoryState;

            // All subscriptions use the UI thread, so the property changes they cause reach
            // bindings on that thread.
            _eva.GetEvent<ShowInputChannelEqEvent>().Subscribe(Setup, ThreadOption.UIThread);
            _eva.GetEvent<ShowOutputChannelEqEvent>().Subscribe(Setup, ThreadOption.UIThread);
            _eva.GetEvent<ShowInputAllXOversEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<ShowOutputChannelXOverEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<ShowAllChannelsEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<FolderSelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<LibrarySelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(Hide, ThreadOption.UIThread);

            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemory_SelectionChanged;
        }

        private void Hide()
        {
            // Forwards to the generic overload; the argument is ignored.
            Hide(true);
        }

        /// <summary>
        /// Generic so a single handler can be subscribed to events with any payload type; both
        /// flags are cleared, so later selection changes keep the panel hidden until the next
        /// Setup.
        /// </summary>
        private void Hide<T>(T t)
        {
            _show = false;
            this.IsVisible = false;
        }

        private void PinnedDeviceMemory_SelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
        {
            // Reads the current module selection from the stored state, because this event
            // delivers the pinned memory view model instead.
            this.IsVisible = _show && GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            // Uses the selection state passed with the event together with the stored pinned
            // memory state.
            this.IsVisible = _show && GetVisibleState(e, _pinnedDeviceMemoryState);
        }

        /// <summary>
        /// The chart is visible only with no module selection while no device memory is pinned,
        /// as is the all-channels view that opens it.
        /// </summary>
        private static bool GetVisibleState(IDeviceModuleSelectionState deviceModuleSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState)
            => deviceModuleSelectionState.CurrentSelectionMode == SelectionMode.None
            && pinnedDeviceMemoryState.Model == null;

        #endregion
        #region ICommand

        public ICommand ToggleAllPassFilterCommand { get; private set; }

        /// <summary>
        /// The view model flag is flipped first and then copied to its curve, so both end up
        /// holding the same new value.
        /// </summary>
        private void ToggleAllPassFilter(OutputBellResponseCurveParamViewModel bellend)
        {
            bellend.IsAllPassFilterMode = !bellend.IsAllPassFilterMode;
            bellend.Curve.IsAllPassFilterMode = bellend.IsAllPassFilterMode;
        }

        #endregion

        #region Setup

        void Setup(InputDspViewModel channel)
        {
            this.Channel = channel;
            // The channel's Charts must contain an Eq entry. Curves and Points are the channel's
            // own collections assigned by reference, so later edits to them show in the chart.
            this.ChartStyle = channel.Charts[ChartTypes.Eq].ChartStyle;
            this.Curves = channel.Charts[ChartTypes.Eq].Curves;
            this.Points = channel.Charts[ChartTypes.Eq].Points;

            // _show is set even if the chart is hidden now, so a later selection change back to
            // no selection can reveal it.
            _show = true;
            // Visibility is the current selection test alone, because _show was just set.
            this.IsVisible = GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
        }

        void Setup(OutputDspViewModel channel)
        {
            this.Channel = channel;
            this.ChartStyle = channel.Charts[ChartTypes.Eq].ChartStyle;
            this.Curves = channel.Charts[ChartTypes.Eq].Curves;
            this.Points = channel.Charts[ChartTypes.Eq].Points;

            _show = true;
            this.IsVisible = GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
        }

        #endregion

        #region Properties

        public DspViewModelBase Channel
        {
            get => _selectedChannel;
            set => SetProperty(ref _selectedChannel, value);
        }

        public ChartStyleInfo ChartStyle
        {
            get { return _chartSyle; }
            set { SetProperty(ref _chartSyle, value); }
        }

        public ObservableCollection<ResponseCurveBase> Curves
        {
            get => _curves;
            set => SetProperty(ref _curves, value);
        }

        public ObservableCollection<BindableBase> Points
        {
            get => _points;
            private set => SetProperty(ref _points, value);
        }

        public bool IsShowPoints
        {
            get => _isShowPoints;
            set => SetProperty(ref _isShowPoints, value);
        }
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
        #endregion

        #region IDisposable Members
        private bool disposedValue = false;

        /// <summary>
        /// Guarded by disposedValue, so repeated calls unsubscribe only once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _eva.GetEvent<ShowInputChannelEqEvent>().Unsubscribe(Setup);
                    _eva.GetEvent<ShowOutputChannelEqEvent>().Unsubscribe(Setup);
                    _eva.GetEvent<ShowInputAllXOversEvent>().Unsubscribe(Hide);
                    _eva.GetEvent<ShowOutputChannelXOverEvent>().Unsubscribe(Hide);
                    _eva.GetEvent<ShowAllChannelsEvent>().Unsubscribe(Hide);
                    _eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Hide);
                    _eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(Hide);
                    _eva.GetEvent<AllLibrariesRemovedEvent>().Unsubscribe(Hide);
                    // Detaching these handlers stops the longer-lived selection states from
                    // keeping this view model alive and updating it after disposal.
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    _pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemory_SelectionChanged;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
