/*
 * Provides the view models behind an output channel's log view: a chart of log series, a list of
 * protection events beside it, a container holding one chart per output of a drive module, and
 * toolbar toggles for each series. A toggle publishes its title through the event aggregator.
 * Every chart, subscribed on the UI thread, then shows or hides its series whose Title equals that
 * string. The chart and the events view model are handed the same dependency list. The chart
 * disposes those dependencies, while the events view model only detaches its handlers from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LiveCharts;
using LiveCharts.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Device.Logs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModule.Module.Events;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Log chart of one output channel: driver current, impedance and protection limiting against
    /// time. The chart owns the log dependencies it draws and releases them on Dispose; its series
    /// are shown and hidden through the log toolbar's Show/HideChannelLogLineSeriesEvent.
    /// </summary>
    internal sealed class StampOutputChannelLogsViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Owned by this chart and disposed in Dispose, even though the events view model holds the
        /// same list.
        /// </summary>
        private readonly List<ILogEntityDependency> _dependencies;
        /// <summary>
        /// Disposed here; its Changed handler is detached first.
        /// </summary>
        private readonly ExportLifetimeContext<IOutputChannelTitleObserver> _titleObserverExport;
        private readonly SubscriptionToken _showToken;
        private readonly SubscriptionToken _hideToken;
        private readonly IEventAggregator _eva;
        private bool _isDisposed;

        public StampOutputChannelLogsViewModel(IOutputDspModel channel,
                                               List<ILogEntityDependency> dependencies,
                                               SeriesCollection graphs,
                                               AxesCollection verticalAxes,
                                               AxesCollection horizontalAxes,
                                               ExportLifetimeContext<IOutputChannelTitleObserver> titleObserverExport,
                                               IEventAggregator eva)
        {
            Channel = channel;
            _dependencies = dependencies;
            Graphs = graphs;
            VerticalAxes = verticalAxes;
            HorizontalAxes = horizontalAxes;
            _titleObserverExport = titleObserverExport;
            _titleObserverExport.Value.Changed += TitleObserver_Changed;
            _eva = eva;
            // Both tokens are kept so Dispose can unsubscribe; the handlers run on the UI thread,
            // where series visibility is changed.
            _showToken = eva.GetEvent<ShowChannelLogLineSeriesEvent>().Subscribe(title => SetSeriesVisibility(title, Visibility.Visible), ThreadOption.UIThread);
            _hideToken = eva.GetEvent<HideChannelLogLineSeriesEvent>().Subscribe(title => SetSeriesVisibility(title, Visibility.Collapsed), ThreadOption.UIThread);
        }

        public IOutputDspModel Channel { get; }

        /// <summary>
        /// Read through the observer each time; its Changed event raises PropertyChanged so
        /// bindings re-read it.
        /// </summary>
        public string Title => _titleObserverExport.Value.Title;

        public SeriesCollection Graphs { get; }

        public AxesCollection VerticalAxes { get; }

        public AxesCollection HorizontalAxes { get; }

        private void TitleObserver_Changed(object sender, EventArgs e) => RaisePropertyChanged(nameof(Title));

        private void SetSeriesVisibility(string title, Visibility visibility)
        {
            // Matches by exact title equality, so every series sharing the title changes together.
            // A title with no match changes nothing.
            foreach (var series in Graphs.OfType<Series>().Where(i => i.Title == title))
            {
                series.Visibility = visibility;
            }
        }

        public void Dispose()
        {
            // Makes Dispose idempotent, so the shared dependencies are never disposed twice by
            // this chart.
            if (_isDisposed) return;
            _isDisposed = true;
            _eva.GetEvent<ShowChannelLogLineSeriesEvent>().Unsubscribe(_showToken);
            _eva.GetEvent<HideChannelLogLineSeriesEvent>().Unsubscribe(_hideToken);
            _titleObserverExport.Value.Changed -= TitleObserver_Changed;
            _titleObserverExport.Dispose();
            // Disposes the dependency list that the events view model also holds.
            _dependencies.ForEach(i => i.Dispose());
        }
    }

    /// <summary>
    /// One protection event read from a log's marker points: which log and how long ago.
    /// </summary>
    internal sealed class ChannelLogEventViewModel
    {
        /// <summary>
        /// The log entity's runtime type name.
        /// </summary>
        public string Log { get; internal set; }

        public string When { get; internal set; }
    }

    /// <summary>
    /// Events beside the log chart of one output channel: the marker points of every log, dated
    /// from the chart's time series, and the amplifier's fault counters. The log dependencies are
    /// shared with the chart, which releases them.
    /// </summary>
    internal sealed class StampOutputChannelLogEventsViewModel : BindableBase, IDisposable
    {
        private readonly List<ILogEntityDependency> _dependencies;
        /// <summary>
        /// Copied to a list in the constructor, so every ReadEvents call joins against the same
        /// snapshot of times.
        /// </summary>
        private readonly IEnumerable<ITimeSeriesItem> _timeSeries;
        private readonly AmpVhfShutdownCounter _vhfShutdownCounter;
        private readonly AmpOvercurrentCounter _overcurrentCounter;
        private readonly AmpDcFaultCounter _dcFaultCounter;
        private readonly ExportLifetimeContext<ITimeSpanFormatterProvider> _formatterExport;
        private bool _isDisposed;

        public StampOutputChannelLogEventsViewModel(IOutputDspModel channel,
                                                    List<ILogEntityDependency> dependencies,
                                                    IEnumerable<ITimeSeriesItem> timeSeries,
                                                    AmpVhfShutdownCounter vhfShutdownCounter,
                                                    AmpOvercurrentCounter overcurrentCounter,
                                                    AmpDcFaultCounter dcFaultCounter,
                                                    ExportLifetimeContext<ITimeSpanFormatterProvider> formatterExport)
        {
            Channel = channel;
            _dependencies = dependencies;
            _timeSeries = timeSeries.ToList();
            _vhfShutdownCounter = vhfShutdownCounter;
            _overcurrentCounter = overcurrentCounter;
            _dcFaultCounter = dcFaultCounter;
            _formatterExport = formatterExport;
            Events = new ObservableCollection<ChannelLogEventViewModel>();

            // Any property change on any log source triggers a full reread of events.
            _dependencies.ForEach(i => i.LogSource.PropertyChanged += Log_PropertyChanged);
            _vhfShutdownCounter.PropertyChanged += Counter_PropertyChanged;
            _overcurrentCounter.PropertyChanged += Counter_PropertyChanged;
            _dcFaultCounter.PropertyChanged += Counter_PropertyChanged;
            // The first read happens here so Events is filled before any change arrives.
            ReadEvents();
        }

        public IOutputDspModel Channel { get; }

        public ObservableCollection<ChannelLogEventViewModel> Events { get; }

        /// <summary>
        /// The counts are read live from the counters. Any counter change raises all three
        /// properties.
        /// </summary>
        public int VhfShutdownCount => _vhfShutdownCounter.Value;

        public int OvercurrentCount => _overcurrentCounter.Value;

        public int DcFaultCount => _dcFaultCounter.Value;

        /// <summary>
        /// Reading goes through SafeGuiInvoker, as the route removal handler does, because
        /// ReadEvents edits the bound observable collection.
        /// </summary>
        private void Log_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(ReadEvents, true);

        private void Counter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(VhfShutdownCount));
            RaisePropertyChanged(nameof(OvercurrentCount));
            RaisePropertyChanged(nameof(DcFaultCount));
        }

        /// <summary>
        /// The dependency refreshes its marker points from the same change notification, so the
        /// events are read again after every log update.
        /// </summary>
        private void ReadEvents()
        {
            // Each marker index of each dependency is joined to time series items with an equal
            // Index. Markers with no matching time are dropped, and duplicate indices give one
            // event per match. Results are sorted by time across all logs. For example, a
            // current-log marker 3 at time 5 and a protect-log marker 1 at time 10 list the
            // current event first.
            var events = from dependency in _dependencies
                         from marker in dependency.MarkerPoints
                         join time in _timeSeries on marker equals time.Index
                         orderby time.Time
                         select new ChannelLogEventViewModel
                         {
                             Log = dependency.LogSource.GetType().Name,
                             When = _formatterExport.Value.ToString(time.Time) ?? string.Empty
                         };
            // The query is finished before Clear, so if it throws, the old events stay shown.
            var list = events.ToList();
            Events.Clear();
            list.ForEach(Events.Add);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            // Only detaches handlers; the dependencies stay alive here because the chart disposes
            // them.
            _dependencies.ForEach(i => i.LogSource.PropertyChanged -= Log_PropertyChanged);
            _vhfShutdownCounter.PropertyChanged -= Counter_PropertyChanged;
            _overcurrentCounter.PropertyChanged -= Counter_PropertyChanged;
            _dcFaultCounter.PropertyChanged -= Counter_PropertyChanged;
            _formatterExport.Dispose();
        }
    }

    /// <summary>
    /// Log charts of every output of one drive module. The factory sets the module and attaches
    /// the route handlers; a removed output takes its chart with it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleMultiChannelLogsViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Set by the factory; Dispose detaches route handlers only when it is not null.
        /// </summary>
        internal DriveModule _module;

        public DriveModuleMultiChannelLogsViewModel()
        {
            Logs = new ObservableCollection<StampOutputChannelLogsViewModel>();
        }

        public ObservableCollection<StampOutputChannelLogsViewModel> Logs { get; }

        internal void Module_RouteAdded(object sender, OuputDspAddedEventArgs e)
        {
            // A new output has no chart until the module is shown again; the selection rebuilds
            // every chart.
        }

        internal void Module_RouteRemoved(object sender, OuputDspRemovedEventArgs e)
        {
            // Charts are matched to the removed output by reference. The ToList copy allows
            // removing from Logs while iterating.
            SafeGuiInvoker.TryInvoke(() =>
            {
                foreach (var log in Logs.Where(i => i.Channel == e.OutputDsp).ToList())
                {
                    Logs.Remove(log);
                    // Removed from the bound list before disposal, so the view drops it first.
                    log.Dispose();
                }
            }, true);
        }

        /// <summary>
        /// Not guarded. A second call finds Logs empty, and detaching a handler that is not
        /// attached has no effect.
        /// </summary>
        public void Dispose()
        {
            if (_module != null)
            {
                _module.RouteAdded -= Module_RouteAdded;
                _module.RouteRemoved -= Module_RouteRemoved;
            }
            // Disposed from a copy, then cleared, so no disposed chart stays in the list.
            Logs.ToList().ForEach(i => i.Dispose());
            Logs.Clear();
        }
    }

    /// <summary>
    /// Toolbar button of one log line series: unticking it hides every series with that title.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceLogChartControllerViewModel : BindableBase
    {
        private readonly IEventAggregator _eva;
        /// <summary>
        /// Starts visible, which matches series that have not been hidden.
        /// </summary>
        private bool _isVisible = true;

        [ImportingConstructor]
        public DeviceLogChartControllerViewModel(IEventAggregator eva)
        {
            _eva = eva;
            // Flipping through the setter makes each click publish the matching event.
            ToggleCommand = new DelegateCommand(() => IsVisible = !IsVisible);
        }

        public Brush Colour { get; set; }

        public string Title { get; set; }

        public ICommand ToggleCommand { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same value
                // publishes nothing.
                if (!SetProperty(ref _isVisible, value)) return;
                // Publishes Title as the key; only series whose Title is the same string react.
                if (value)
                    _eva.GetEvent<ShowChannelLogLineSeriesEvent>().Publish(Title);
                else
                    _eva.GetEvent<HideChannelLogLineSeriesEvent>().Publish(Title);
            }
        }
    }
}
