/*
 * Builds the tune toolbar from selection events on the event aggregator, with each part
 * subscribing on the UI thread and updating itself when a module, input, output, all-channels,
 * multi-selection or no-module event arrives. The toolbar view model rebuilds its channel buttons
 * only when the selected module changes. Each button's command republishes a selection event for
 * its own module, and the same subscribers then receive that event. The channel-name part shows a
 * namer only for a single input or all-channels selection. The chart buttons remember the last
 * followed module and output, so a press publishes the matching channel strip event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModule.Module.Events;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// A channel button of the tune toolbar: pressing it selects that channel of the module.
    /// </summary>
    public abstract class ChannelSelectorButtonViewModelBase : BindableBase
    {
        public string Name { get; set; }

        public DelegateCommand ShowCommand { get; protected set; }
    }

    public sealed class InputChannelToolbarButtonViewModel : ChannelSelectorButtonViewModelBase
    {
        /// <summary>
        /// The parameterless constructor leaves Name and ShowCommand null, while the internal
        /// constructor used by the toolbar sets both.
        /// </summary>
        public InputChannelToolbarButtonViewModel()
        {
        }

        internal InputChannelToolbarButtonViewModel(string name, DelegateCommand showCommand)
        {
            Name = name;
            ShowCommand = showCommand;
        }
    }

    public sealed class OutputChannelToolbarButtonViewModel : ChannelSelectorButtonViewModelBase
    {
        public OutputChannelToolbarButtonViewModel()
        {
        }

        internal OutputChannelToolbarButtonViewModel(string name, DelegateCommand showCommand)
        {
            Name = name;
            ShowCommand = showCommand;
        }
    }

    /// <summary>
    /// Edits the name of the selected input channel.
    /// </summary>
    internal sealed class InputChannelNamerViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Input band-info path whose Value is the channel name; this view model reads and writes
        /// through it and relays its change notifications.
        /// </summary>
        private readonly BandInfoPath _name;

        public InputChannelNamerViewModel(string title, BandInfoPath name)
        {
            Title = title;
            _name = name;
            // The handler stays attached until Dispose, and ChannelNameViewModel.Show disposes the
            // previous namer before replacing it.
            _name.PropertyChanged += Name_PropertyChanged;
        }

        public string Title { get; }

        public string Name
        {
            get => _name.Value;
            // A write goes straight to the path, and Name is re-raised only when the path itself
            // reports a change.
            set => _name.Value = value;
        }

        /// <summary>
        /// Any property change on the path, whatever its name, is re-raised as Name.
        /// </summary>
        private void Name_PropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(Name));

        public void Dispose() => _name.PropertyChanged -= Name_PropertyChanged;
    }

    /// <summary>
    /// The toolbar's channel name: the namer of the selected input, none for other selections.
    /// </summary>
    internal sealed class ChannelNameViewModel : BindableBase
    {
        private InputChannelNamerViewModel _namer;

        public ChannelNameViewModel(IEventAggregator eva)
        {
            // Input selection and all-channels both route to ShowInput, while output selection,
            // multi-selections and the no-module event clear the namer.
            eva.GetEvent<InputChannelSelectedEvent>().Subscribe(p => ShowInput(p.Module), ThreadOption.UIThread);
            eva.GetEvent<ShowAllChannelsEvent>().Subscribe(ShowInput, ThreadOption.UIThread);
            eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(p => Show(null), ThreadOption.UIThread);
            eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(() => Show(null), ThreadOption.UIThread);
            eva.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(p => Show(null), ThreadOption.UIThread);
            eva.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(p => Show(null), ThreadOption.UIThread);
        }

        public InputChannelNamerViewModel Namer
        {
            get => _namer;
            private set => SetProperty(ref _namer, value);
        }

        public void Show(InputChannelNamerViewModel namer)
        {
            // Disposing the old namer first detaches it from its path, so a replaced namer stops
            // relaying changes; passing null just clears the namer.
            Namer?.Dispose();
            Namer = namer;
        }

        private void ShowInput(DriveModule module)
        {
            // Takes the first BandInfoPath among the input model's values, and the module's
            // logical name becomes the namer's title; if the input is not an IInputDspModel or
            // holds no such path, no namer is shown.
            var path = (module.Input as IInputDspModel)?.Values.OfType<BandInfoPath>().FirstOrDefault();
            Show(path == null ? null : new InputChannelNamerViewModel(module.LogicalName, path));
        }
    }

    /// <summary>
    /// Toggle of one chart category (EQ, crossover or logs) for the selected channel.
    /// </summary>
    internal sealed class ChartTypeSelectionButtonViewModel : BindableBase
    {
        private bool _isSelected;

        public ChartTypeSelectionButtonViewModel(ToolbarTuneChartCategory category, Action<ToolbarTuneChartCategory> select)
        {
            Category = category;
            // The command captures its own category, so Select learns which button was pressed.
            SelectCommand = new DelegateCommand(() => select(category));
        }

        public ToolbarTuneChartCategory Category { get; }

        public ICommand SelectCommand { get; }

        /// <summary>
        /// Follow recomputes this on every button for each selection event, while the button's own
        /// command only asks Select to publish.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }

    /// <summary>
    /// EQ, crossover and logs buttons. A press asks for that chart of the selected input (for the
    /// whole module) or output channel through the channel strip events the graphing area follows.
    /// </summary>
    internal sealed class ChartTypeSelectionButtonsCollection : ObservableCollection<ChartTypeSelectionButtonViewModel>
    {
        private readonly IEventAggregator _eva;
        /// <summary>
        /// _module and _output record the last followed selection; a non-null _output means an
        /// output channel is current, and Select checks it first.
        /// </summary>
        private DriveModule _module;
        private IOutputDspModel _output;

        public ChartTypeSelectionButtonsCollection(IEventAggregator eva)
        {
            _eva = eva;
            // Creates one button per enum value, in Enum.GetValues order.
            foreach (ToolbarTuneChartCategory category in Enum.GetValues(typeof(ToolbarTuneChartCategory)))
            {
                Add(new ChartTypeSelectionButtonViewModel(category, Select));
            }
            // Input and output selections pick Xover when their view is Xover and Eq otherwise, so
            // a payload with GraphView.Current highlights Eq.
            eva.GetEvent<InputChannelSelectedEvent>().Subscribe(p => Follow(p.Module, null, p.View == GraphView.Xover ? ToolbarTuneChartCategory.Xover : ToolbarTuneChartCategory.Eq), ThreadOption.UIThread);
            eva.GetEvent<ShowAllChannelsEvent>().Subscribe(m => Follow(m, null, ToolbarTuneChartCategory.Xover), ThreadOption.UIThread);
            eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(p => Follow(p.Module, p.Channel, p.EqView == GraphView.Xover ? ToolbarTuneChartCategory.Xover : ToolbarTuneChartCategory.Eq), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowInputEqEvent>().Subscribe(m => Follow(m, null, ToolbarTuneChartCategory.Eq), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowAllXoverCurvesEvent>().Subscribe(m => Follow(m, null, ToolbarTuneChartCategory.Xover), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowAllLogsEvent>().Subscribe(m => Follow(m, null, ToolbarTuneChartCategory.Logs), ThreadOption.UIThread);
            // Output channel strip events carry only the channel, so the last followed module is
            // kept alongside it.
            eva.GetEvent<ChannelStripShowOutputEqEvent>().Subscribe(c => Follow(_module, c, ToolbarTuneChartCategory.Eq), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowOutputXoverEvent>().Subscribe(c => Follow(_module, c, ToolbarTuneChartCategory.Xover), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowLogsEvent>().Subscribe(c => Follow(_module, c, ToolbarTuneChartCategory.Logs), ThreadOption.UIThread);
            // A null category matches no button, so every button is cleared, and with both fields
            // null a later press publishes nothing.
            eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(() => Follow(null, null, null), ThreadOption.UIThread);
        }

        private void Follow(DriveModule module, IOutputDspModel output, ToolbarTuneChartCategory? category)
        {
            _module = module;
            _output = output;
            foreach (var button in this) button.IsSelected = button.Category == category;
        }

        private void Select(ToolbarTuneChartCategory category)
        {
            // With an output followed, a press publishes the output-level event for it; otherwise
            // it publishes the module-level event. For example, after an
            // OutputChannelSelectedEvent for OUT2 with EqView Xover, the Xover button is
            // highlighted. Pressing Logs then publishes ChannelStripShowLogsEvent with OUT2, which
            // Follow also receives, moving the highlight to Logs.
            if (_output != null)
            {
                switch (category)
                {
                    case ToolbarTuneChartCategory.Eq: _eva.GetEvent<ChannelStripShowOutputEqEvent>().Publish(_output); break;
                    case ToolbarTuneChartCategory.Xover: _eva.GetEvent<ChannelStripShowOutputXoverEvent>().Publish(_output); break;
                    case ToolbarTuneChartCategory.Logs: _eva.GetEvent<ChannelStripShowLogsEvent>().Publish(_output); break;
                }
            }
            else if (_module != null)
            {
                switch (category)
                {
                    case ToolbarTuneChartCategory.Eq: _eva.GetEvent<ChannelStripShowInputEqEvent>().Publish(_module); break;
                    case ToolbarTuneChartCategory.Xover: _eva.GetEvent<ChannelStripShowAllXoverCurvesEvent>().Publish(_module); break;
                    case ToolbarTuneChartCategory.Logs: _eva.GetEvent<ChannelStripShowAllLogsEvent>().Publish(_module); break;
                }
            }
        }
    }

    /// <summary>
    /// The tune toolbar ("Tune.Module.Toolbar"): the selected module's channel buttons, the
    /// channel name and the chart category buttons.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ToolbarViewModel : BindableBase
    {
        private readonly IEventAggregator _eva;
        /// <summary>
        /// The module whose buttons are currently shown, or null when there is none.
        /// </summary>
        private DriveModule _module;

        [ImportingConstructor]
        public ToolbarViewModel(IEventAggregator eva)
        {
            _eva = eva;
            Channels = new ObservableCollection<ChannelSelectorButtonViewModelBase>();
            SelectedChannelName = new ChannelNameViewModel(eva);
            SelectedChartTypeButtons = new ChartTypeSelectionButtonsCollection(eva);

            eva.GetEvent<InputChannelSelectedEvent>().Subscribe(p => Load(p.Module), ThreadOption.UIThread);
            eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(p => Load(p.Module), ThreadOption.UIThread);
            eva.GetEvent<ShowAllChannelsEvent>().Subscribe(Load, ThreadOption.UIThread);
            eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(() => Load(null), ThreadOption.UIThread);
            eva.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(p => Load(null), ThreadOption.UIThread);
            eva.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(p => Load(null), ThreadOption.UIThread);
            eva.GetEvent<MultiDriveModulesSelectedEvent>().Subscribe(p => Load(null), ThreadOption.UIThread);
        }

        public ChannelNameViewModel SelectedChannelName { get; }

        public ObservableCollection<ChannelSelectorButtonViewModelBase> Channels { get; }

        public ChartTypeSelectionButtonsCollection SelectedChartTypeButtons { get; }

        private void Load(DriveModule module)
        {
            // Reselecting within the same module, such as IN and then OUT1, keeps the existing
            // buttons. Only a different module, or a change to null, rebuilds them.
            if (ReferenceEquals(module, _module)) return;
            _module = module;
            Channels.Clear();
            // With no module, as after no-module and multi-selection events, the toolbar is left
            // without channel buttons.
            if (module == null) return;

            // Buttons are added in this order: all channels, IN, then one OUT button per output in
            // module.Outputs order. Each command captures the local module rather than _module, so
            // it publishes for the module it was built for.
            Channels.Add(new ShowAllChannelsToolbarButtonViewModel(new DelegateCommand(() => _eva.GetEvent<ShowAllChannelsEvent>().Publish(module))));
            Channels.Add(new InputChannelToolbarButtonViewModel("IN", new DelegateCommand(() =>
                _eva.GetEvent<InputChannelSelectedEvent>().Publish(new InputChannelSelectedEventPayload { Module = module, View = GraphView.Current }))));
            foreach (var output in module.Outputs)
            {
                var channel = output;
                // The label uses the output's ChannelNo, so ChannelNo 3 gives "OUT3", and the
                // command republishes that channel with the current graph view.
                Channels.Add(new OutputChannelToolbarButtonViewModel($"OUT{channel.ChannelNo}", new DelegateCommand(() =>
                    _eva.GetEvent<OutputChannelSelectedEvent>().Publish(new OutputChannelSelectedEventPayload { Module = module, Channel = channel, EqView = GraphView.Current }))));
            }
        }
    }
}
