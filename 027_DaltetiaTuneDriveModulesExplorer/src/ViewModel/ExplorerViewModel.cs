/*
 * Maintains the tiles in the shared Items collection and routes clicks on them into
 * event-aggregator messages. The view runs StartCommand once. Start takes a locked snapshot of the
 * physical and virtual modules and subscribes to their add and remove events and to every group's
 * activation. It then builds tiles through AddModuleTile and AddGroupTile, which record each tile
 * in _moduleTiles or _groupTiles as well as in Items. The selection handlers clear the group
 * context, mark channels and publish the result. _groupContext holds the selected group, and
 * SetGroupContext copies it into every input and output tile. Dispose detaches every handler and
 * removes every tile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Daltetia.Tune.Thumbnails;
using Daltetia.TuneDriveModules.Explorer.Module.Providers;
using Daltetia.TuneDriveModules.Explorer.Module.Views;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

/// <summary>
/// The drive-modules canvas of the tune view. It keeps one tile per active drive module and one per
/// activated group in the shared item collection, turns clicks on channels into the channel
/// selection events that the tune workspace follows, and hands the selected group to every input
/// so that channels can join or leave it. Shared, so the canvas and its floating commands see one
/// instance.
/// </summary>
[Export(typeof(ExplorerViewModel))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class ExplorerViewModel : BindableBase, IDisposable
{
    /// <summary>
    /// Tiles with no remembered position are laid out in rows of this many cells.
    /// </summary>
    private const int TilesPerRow = 8;

    private readonly IEventAggregator _eventAggregator;
    private readonly ExplorerItemsObservableCollection _items;
    private readonly DriveModulesObserverProvider _modulesObserver;
    private readonly AttachedDeviceSupervisors _deviceSupervisors;
    private readonly GroupsSupervisorProvider _groupsSupervisor;
    private readonly IDriveModuleSessionInfoProvider _sessionInfoProvider;
    private readonly ISmoothedMetersProvider _metersProvider;
    private readonly DriveModuleThumbnailsAnnotatorProvider _thumbnailAnnotator;
    private readonly ContentViewExtentProvider _extent;
    private readonly BringDeviceIntoFocusInDeviceSetupViewCommand _showDeviceCommand;
    private readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
    private readonly ExportFactory<IProtectionMeterObserversFactory> _protectionMeterObserversFactory;
    private readonly ExportFactory<IAppendDeviceInfoToExceptionDataProvider> _deviceInfoAppender;
    private readonly ExportFactory<GroupViewModel> _groupViewModelFactory;
    private readonly ExportFactory<QuantizedDecibelTicksProvider> _ticksFactory;
    private readonly ResponseCurveBuilder _curveBuilder;
    private readonly IInputEqCurvesBrushFactory _brushFactory;
    private readonly IThumbnailCurvesGraphingConfiguration _thumbnailConfiguration;
    /// <summary>
    /// Positions of removed tiles that had an input. RemoveModuleTile fills it and AddModuleTile
    /// reads it, so a module that comes back returns to its old place.
    /// </summary>
    private readonly ModulesPositionMemory _positions = new();
    /// <summary>
    /// One tile per module. The key check in AddModuleTile stops a module from getting two tiles,
    /// and the count gives the next free cell.
    /// </summary>
    private readonly Dictionary<DriveModule, DriveModuleViewModelBase> _moduleTiles = new();
    /// <summary>
    /// Each group tile keeps its MEF export, so RemoveGroupTile can dispose the export as well as
    /// the view model.
    /// </summary>
    private readonly Dictionary<GroupModel, ExportLifetimeContext<GroupViewModel>> _groupTiles = new();
    /// <summary>
    /// Kept as a DelegateCommand so that Start can raise CanExecuteChanged on it once it has run.
    /// </summary>
    private readonly DelegateCommand _startCommand;

    private ExplorerViews _view;
    private DriveModuleQuickView _quickView;
    /// <summary>
    /// The selected group, or null. Every input and output tile carries it as its GroupContext, and
    /// new tiles copy it when they are built.
    /// </summary>
    private GroupViewModel _groupContext;
    private bool _started;
    private bool _isDisposed;

    [ImportingConstructor]
    public ExplorerViewModel(IEventAggregator eventAggregator,
        ExplorerItemsObservableCollection items,
        NoModulesViewModel noModules,
        DriveModulesObserverProvider modulesObserver,
        AttachedDeviceSupervisors deviceSupervisors,
        GroupsSupervisorProvider groupsSupervisor,
        IDriveModuleSessionInfoProvider sessionInfoProvider,
        ISmoothedMetersProvider metersProvider,
        DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotator,
        ContentViewExtentProvider extent,
        BringDeviceIntoFocusInDeviceSetupViewCommand showDeviceCommand,
        ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
        ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserversFactory,
        ExportFactory<IAppendDeviceInfoToExceptionDataProvider> deviceInfoAppender,
        ExportFactory<GroupViewModel> groupViewModelFactory,
        ExportFactory<QuantizedDecibelTicksProvider> ticksFactory,
        ResponseCurveBuilder curveBuilder,
        IInputEqCurvesBrushFactory brushFactory,
        IThumbnailCurvesGraphingConfiguration thumbnailConfiguration,
        ApplicationSession applicationSession)
    {
        _eventAggregator = eventAggregator;
        _items = items;
        NoModules = noModules;
        _modulesObserver = modulesObserver;
        _deviceSupervisors = deviceSupervisors;
        _groupsSupervisor = groupsSupervisor;
        _sessionInfoProvider = sessionInfoProvider;
        _metersProvider = metersProvider;
        _thumbnailAnnotator = thumbnailAnnotator;
        _extent = extent;
        _showDeviceCommand = showDeviceCommand;
        _filterPolicyFactory = filterPolicyFactory;
        _protectionMeterObserversFactory = protectionMeterObserversFactory;
        _deviceInfoAppender = deviceInfoAppender;
        _groupViewModelFactory = groupViewModelFactory;
        _ticksFactory = ticksFactory;
        _curveBuilder = curveBuilder;
        _brushFactory = brushFactory;
        _thumbnailConfiguration = thumbnailConfiguration;

        // The canvas starts at the full extent of the content view; ShowTiles later moves its
        // offsets.
        ViewSettings = new ContentViewSettings { Width = extent.Width, Height = extent.Height };
        // The view stays in Starting until Start picks a state, or ends early when no discovery
        // service is available.
        View = ExplorerViews.Starting;
        _quickView = applicationSession.DriveModuleQuickView;
        // The quick view starts from the session's value and then follows the change event; Prism
        // delivers the event on the UI thread.
        _eventAggregator.GetEvent<DriveModuleQuickViewChangedEvent>().Subscribe(v => QuickView = v, ThreadOption.UIThread);

        // CanExecute turns false once Start has set _started.
        _startCommand = new DelegateCommand(Start, () => !_started);
        // These commands are created once and handed to every tile, so a click on any tile runs
        // the handlers here. A parameter of the wrong type becomes null, and each handler returns
        // early on null.
        SelectInputDspCommand = new DelegateCommand<object>(p => SelectInput(p as InputDspViewModel, GraphView.Current));
        MultiSelectInputDspCommand = new DelegateCommand<object>(p => MultiSelectInput(p as InputDspViewModel));
        SelectOutputDspCommand = new DelegateCommand<object>(p => SelectOutput(p as OutputDspViewModelBase, GraphView.Current));
        MultiSelectOutputDspCommand = new DelegateCommand<object>(p => MultiSelectOutput(p as OutputDspViewModelBase));
        ShowInputEqCurveCommand = new DelegateCommand<object>(p => SelectInput(p as InputDspViewModel, GraphView.Eq));
        ShowInputXOverCurveCommand = new DelegateCommand<object>(p => SelectInput(p as InputDspViewModel, GraphView.Xover));
        ShowOutputEqCurveCommand = new DelegateCommand<object>(p => SelectOutput(p as OutputDspViewModelBase, GraphView.Eq));
        ShowOutputXOverCurveCommand = new DelegateCommand<object>(p => SelectOutput(p as OutputDspViewModelBase, GraphView.Xover));
        SelectGroupCommand = new DelegateCommand<object>(p => SelectGroup(p as GroupViewModel));
    }

    public ICommand StartCommand => _startCommand;
    public ICommand SelectInputDspCommand { get; }
    public ICommand MultiSelectInputDspCommand { get; }
    public ICommand SelectOutputDspCommand { get; }
    public ICommand MultiSelectOutputDspCommand { get; }
    public ICommand ShowInputEqCurveCommand { get; }
    public ICommand ShowInputXOverCurveCommand { get; }
    public ICommand ShowOutputEqCurveCommand { get; }
    public ICommand ShowOutputXOverCurveCommand { get; }
    public ICommand SelectGroupCommand { get; }

    public ExplorerItemsObservableCollection Items => _items;

    public NoModulesViewModel NoModules { get; }

    public ContentViewSettings ViewSettings { get; }

    public ExplorerViews View
    {
        get => _view;
        private set => SetProperty(ref _view, value);
    }

    /// <summary>
    /// What every channel on the canvas shows, as chosen with the shell's quick-view buttons.
    /// </summary>
    public DriveModuleQuickView QuickView
    {
        get => _quickView;
        private set => SetProperty(ref _quickView, value);
    }

    /// <summary>
    /// Runs once, when the canvas is first shown: builds the tiles of the modules and groups that
    /// exist now, then follows the modules observer and the groups' activation.
    /// </summary>
    private void Start()
    {
        // Stops a second run even when a caller ignores CanExecute.
        if (_started) return;
        _started = true;
        _startCommand.RaiseCanExecuteChanged();

        // When no discovery service is available, Start ends here without any subscription, so the
        // canvas stays in this state.
        if (_deviceSupervisors.Availability == DiscoveryServiceAvailability.None)
        {
            View = ExplorerViews.NoDiscoveryServicesFound;
            return;
        }

        // The snapshot and the subscription are taken under the observer's lock, so a module
        // that arrives in between is neither lost nor added twice.
        List<DriveModule> physicals;
        lock (_modulesObserver.Physical.SyncObject)
        {
            physicals = _modulesObserver.Physical.ActiveModules.ToList();
            _modulesObserver.Physical.ModuleAdded += Physical_ModuleAdded;
            _modulesObserver.Physical.ModuleRemoved += Module_ModuleRemoved;
        }
        List<DriveModule> virtuals;
        lock (_modulesObserver.Virtual.SyncObject)
        {
            virtuals = _modulesObserver.Virtual.ActiveModules.ToList();
            _modulesObserver.Virtual.ModuleAdded += Virtual_ModuleAdded;
            _modulesObserver.Virtual.ModuleRemoved += Module_ModuleRemoved;
        }
        // Tiles are built outside the locks. Physical modules go first, so they take the first
        // free cells.
        physicals.ForEach(m => AddModuleTile(m, false));
        virtuals.ForEach(m => AddModuleTile(m, true));

        // Every group is subscribed, active or not, so a later activation still adds its tile.
        foreach (var group in _groupsSupervisor.Groups.Values)
        {
            group.Activated += Group_Activated;
            group.Deactivated += Group_Deactivated;
            if (group.IsActivated) AddGroupTile(group);
        }

        // Focus requests from other parts of the shell select the matching input or output on the
        // canvas.
        _eventAggregator.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>().Subscribe(BringInputIntoFocus, ThreadOption.UIThread);
        _eventAggregator.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>().Subscribe(BringOutputIntoFocus, ThreadOption.UIThread);

        // ShowTiles runs after all tiles are placed, so the offsets cover every module and group
        // that exists at start.
        ShowTiles();
        RefreshView();
    }

    #region Modules

    private void Physical_ModuleAdded(object sender, DriveModuleAddedEventArgs e)
        => SafeGuiInvoker.TryInvoke(() => { AddModuleTile(e.Module, false); RefreshView(); });

    private void Virtual_ModuleAdded(object sender, DriveModuleAddedEventArgs e)
        => SafeGuiInvoker.TryInvoke(() => { AddModuleTile(e.Module, true); RefreshView(); });

    /// <summary>
    /// One handler serves both observers, because removal only needs the module as the key.
    /// </summary>
    private void Module_ModuleRemoved(object sender, DriveModuleRemovedEventArgs e)
        => SafeGuiInvoker.TryInvoke(() => { RemoveModuleTile(e.Module); RefreshView(); });

    private void AddModuleTile(DriveModule module, bool isVirtual)
    {
        // A null module, or one that already has a tile, is ignored.
        if (module == null || _moduleTiles.ContainsKey(module)) return;

        // The position is kept per device and input, under its own prefix for virtual devices.
        var key = $"{(isVirtual ? "virtual/" : string.Empty)}{module.SourceDevice.DeviceInfo.DeviceHandle}/{module.LogicalName}/tune.explorer.view";
        var hasStoredPosition = _sessionInfoProvider.TryFetch(key, out var sessionInfo);
        // When nothing is stored, a new entry is created under the same key and given to the tile.
        // Only a fetched entry counts as a stored position below.
        if (!hasStoredPosition) sessionInfo = _sessionInfoProvider.Create(key);

        DriveModuleViewModelBase tile = isVirtual
            ? new VirtualDriveModuleViewModel(module, _metersProvider, _filterPolicyFactory, sessionInfo, _thumbnailAnnotator, _eventAggregator, _protectionMeterObserversFactory, _deviceInfoAppender)
            : new PhysicalDriveModuleViewModel(module, _metersProvider, _filterPolicyFactory, sessionInfo, _thumbnailAnnotator, _eventAggregator, _protectionMeterObserversFactory, _deviceInfoAppender);

        // The tile uses this view model's commands, not its own, so its clicks reach the selection
        // handlers here.
        tile.SelectInputDspCommand = SelectInputDspCommand;
        tile.MultiSelectInputDspCommand = MultiSelectInputDspCommand;
        tile.SelectOutputDspCommand = SelectOutputDspCommand;
        tile.MultiSelectOutputDspCommand = MultiSelectOutputDspCommand;
        tile.ShowInputEqCurveCommand = ShowInputEqCurveCommand;
        tile.ShowInputXOverCurveCommand = ShowInputXOverCurveCommand;
        tile.ShowOutputEqCurveCommand = ShowOutputEqCurveCommand;
        tile.ShowOutputXOverCurveCommand = ShowOutputXOverCurveCommand;
        tile.ShowDeviceCommand = _showDeviceCommand;
        if (tile.InputDsp is InputDspViewModel input)
        {
            // The input's settings button brings the module's source device into focus in device
            // setup.
            input.SettingsCommand = new DelegateCommand(() => _showDeviceCommand.Execute(module.SourceDevice));
            // New tiles copy the current group context so they match the tiles already shown.
            input.GroupContext = _groupContext;
        }
        foreach (var channel in tile.Channels)
        {
            channel.GroupContext = _groupContext;
        }

        // A module that was on the canvas before goes back where it was; otherwise the stored
        // session position is used, and a new module takes the next free cell.
        if (tile.InputDsp != null && _positions.TryGet(tile, out var remembered))
        {
            tile.Move(remembered);
        }
        else if (hasStoredPosition)
        {
            tile.Move(new Point(sessionInfo.X, sessionInfo.Y));
        }
        else
        {
            // The index is the tile count before this tile is added. For example, index 10 with 8
            // per row gives column 2 and row 1, so x = HalfWidth + 2 × EffectiveCellWidth and y =
            // HalfHeight + 1 × EffectiveCellHeight.
            var index = _moduleTiles.Count;
            tile.Move(new Point(_extent.HalfWidth + (index % TilesPerRow) * TuneViewGrid.EffectiveCellWidth,
                                _extent.HalfHeight + (index / TilesPerRow) * TuneViewGrid.EffectiveCellHeight));
        }
        // Visible tiles are the ones ShowTiles takes into account.
        tile.IsVisible = true;

        _moduleTiles.Add(module, tile);
        _items.Add(tile);
    }

    private void RemoveModuleTile(DriveModule module)
    {
        // A null module, or one without a tile, is ignored.
        if (module == null || !_moduleTiles.TryGetValue(module, out var tile)) return;

        // The position is stored before the tile is disposed, so re-adding the module puts it
        // back.
        if (tile.InputDsp != null) _positions.Store(tile);
        _moduleTiles.Remove(module);
        _items.Remove(tile);

        // A selected channel of the module is dropped from the selection that was published.
        var wasSelected = (tile.InputDsp as InputDspViewModel)?.IsSelected == true || tile.Channels.Any(c => c.IsSelected);
        // The thumbnails the annotator gave the input are released with it.
        if (tile.InputDsp is InputDspViewModel input)
        {
            input.EqThumbnail.DisposeOf();
            input.XoverThumbnail.DisposeOf();
        }
        // The input and the output channels are disposed before the tile that holds them.
        tile.InputDsp?.Dispose();
        tile.Channels.ToList().ForEach(c => c.Dispose());
        tile.Dispose();
        // The selection is published again only after the tile has left Items, so the new
        // selection no longer includes its channels.
        if (wasSelected) PublishSelection();
    }

    #endregion

    #region Channel selection

    /// <summary>
    /// Single select: ends any group context, clears the I/O selection in Items through
    /// DeselectIOChannels, marks this input and publishes it with the requested graph view.
    /// </summary>
    private void SelectInput(InputDspViewModel input, GraphView view)
    {
        if (input == null) return;
        ClearGroupContext();

        _items.DeselectIOChannels(input);
        input.IsSelected = true;

        // The payload carries the module and the view, so the workspace knows which channel to
        // show and which graph to open.
        _eventAggregator.GetEvent<InputChannelSelectedEvent>().Publish(new InputChannelSelectedEventPayload { Module = input.Module, View = view });
    }

    private void SelectOutput(OutputDspViewModelBase output, GraphView view)
    {
        if (output == null) return;
        ClearGroupContext();

        _items.DeselectIOChannels(output);
        output.IsSelected = true;

        // The output payload carries the module, the output model and the graph view, the last one
        // as EqView.
        _eventAggregator.GetEvent<OutputChannelSelectedEvent>().Publish(new OutputChannelSelectedEventPayload { Module = output.Module, Channel = output.Subject, EqView = view });
    }

    /// <summary>
    /// Inputs and outputs are never selected together: with outputs selected, a multi-select click
    /// on an input starts a new selection with that input alone.
    /// </summary>
    private void MultiSelectInput(InputDspViewModel input)
    {
        if (input == null) return;
        if (!_items.CanSelectInputChannels)
        {
            SelectInput(input, GraphView.Current);
            return;
        }
        ClearGroupContext();
        // Because this toggles, a second multi-select click removes the channel. PublishSelection
        // then reports what remains, which may be nothing.
        input.IsSelected = !input.IsSelected;
        PublishSelection();
    }

    private void MultiSelectOutput(OutputDspViewModelBase output)
    {
        if (output == null) return;
        if (!_items.CanSelectOutputChannels)
        {
            SelectOutput(output, GraphView.Current);
            return;
        }
        ClearGroupContext();
        output.IsSelected = !output.IsSelected;
        PublishSelection();
    }

    /// <summary>
    /// Publishes what is selected now: nothing, one channel, or several channels of one kind, each
    /// with its own deadband observer for relative gain edits.
    /// </summary>
    private void PublishSelection()
    {
        var inputs = _items.FetchInputSelection();
        var outputs = _items.FetchOutputSelection();

        // Channels of several drive modules make a multi-module selection, announced before the
        // channels themselves.
        var modules = inputs.Select(i => i.Module).Concat(outputs.Select(o => o.Module)).Distinct().ToList();
        if (modules.Count > 1) _eventAggregator.GetEvent<MultiDriveModulesSelectedEvent>().Publish(modules);

        // The branches are tried in order, so one input alongside outputs falls through to the
        // output cases. Example: two inputs from two modules publish
        // MultiDriveModulesSelectedEvent first and then one tuple per input.
        if (inputs.Count == 1 && outputs.Count == 0)
        {
            SelectInput(inputs[0], GraphView.Current);
        }
        else if (inputs.Count > 1)
        {
            // Each input gets its own new observer, so no deadband state is shared between
            // channels or between one publication and the next.
            _eventAggregator.GetEvent<MultiInputChannelsSelectedEvent>().Publish(
                inputs.Select(i => Tuple.Create(i.Module.Input, (IRelativeDeadbandObserver<RelativeGainDeadband>)new RelativeGainDeadbandObserver())).ToList());
        }
        else if (outputs.Count == 1)
        {
            SelectOutput(outputs[0], GraphView.Current);
        }
        else if (outputs.Count > 1)
        {
            _eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Publish(
                outputs.Select(o => Tuple.Create(o.Module, o.Subject, (IRelativeDeadbandObserver<RelativeGainDeadband>)new RelativeGainDeadbandObserver())).ToList());
        }
        else
        {
            _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Publish();
        }
    }

    private void BringInputIntoFocus(IInputChannel channel)
    {
        // The input whose module's Input is the channel is chosen. With no match, null makes
        // SelectInput return without any change.
        var input = _moduleTiles.Values.Select(t => t.InputDsp).OfType<InputDspViewModel>().FirstOrDefault(i => i.Module.Input == channel);
        SelectInput(input, GraphView.Current);
    }

    private void BringOutputIntoFocus(IOutputDspModel channel)
    {
        // The output tile whose Subject is the channel is chosen. With no match, SelectOutput
        // returns without any change.
        var output = _moduleTiles.Values.SelectMany(t => t.Channels).FirstOrDefault(o => o.Subject == channel);
        SelectOutput(output, GraphView.Current);
    }

    #endregion

    #region Groups

    /// <summary>
    /// The sender is cast to GroupModel, since these handlers are only attached to groups.
    /// </summary>
    private void Group_Activated(object sender, EventArgs e)
        => SafeGuiInvoker.TryInvoke(() => AddGroupTile((GroupModel)sender));

    private void Group_Deactivated(object sender, EventArgs e)
        => SafeGuiInvoker.TryInvoke(() => RemoveGroupTile((GroupModel)sender));

    private void AddGroupTile(GroupModel group)
    {
        // A group that already has a tile is ignored.
        if (_groupTiles.ContainsKey(group)) return;

        var export = _groupViewModelFactory.CreateExport();
        IDoubleFilterPolicy gainFilter;
        IDoubleFilterPolicy delayFilter;
        // The filter and ticks exports live only inside these blocks. The policies and the tick
        // collection they created are what the group tile keeps.
        using (var filters = _filterPolicyFactory.CreateExport())
        {
            gainFilter = filters.Value.Create(group.GainQuantisedValues);
            delayFilter = filters.Value.Create(group.DelayQuantisedValues);
        }
        System.Windows.Media.DoubleCollection gainTicks;
        using (var ticks = _ticksFactory.CreateExport())
        {
            gainTicks = ticks.Value.Create(group.GainQuantisedValues.OfType<IQuantisedDoubleValue>(), 6);
        }
        // The curve id includes the group number, so each group gets its own curve.
        var curve = _curveBuilder.CreateThumbnailSumCurve($"Tune/Group/Sum.curve/{group.GroupNumber}", "Group Sum Curve",
            _brushFactory.CreateGroupSigmaLineBrush(), group.SummedFrequencyResponse, -15.0, 15.0);
        var thumbnail = new GroupEqThumbnailCurveViewModel(new ObservableCollection<ThumbnailResponseCurveBase> { curve }, _thumbnailConfiguration.EqChartStyle);

        // The tile is set up completely and made visible before it is added to Items.
        export.Value.Init(group, gainFilter, delayFilter, gainTicks, thumbnail);
        export.Value.IsVisible = true;
        _groupTiles.Add(group, export);
        _items.Add(export.Value);
    }

    private void RemoveGroupTile(GroupModel group)
    {
        if (!_groupTiles.TryGetValue(group, out var export)) return;

        // When the selected group is removed, the context is cleared first, so no channel keeps
        // pointing to a view model that is about to be disposed.
        if (_groupContext == export.Value) ClearGroupContext();
        _groupTiles.Remove(group);
        _items.Remove(export.Value);
        // The view model is disposed before the export that created it.
        export.Value.Dispose();
        export.Dispose();
    }

    /// <summary>
    /// Selecting a group replaces the channel selection: every input and output shows the group,
    /// so inputs can be added to it or removed from it. Selecting the same group again ends that.
    /// </summary>
    private void SelectGroup(GroupViewModel group)
    {
        if (group == null) return;
        // Selecting the group that is already selected closes it.
        if (_groupContext == group)
        {
            ClearGroupContext();
            return;
        }

        // The channel selection is cleared, and the workspace is told nothing is selected, before
        // the group is announced.
        _items.DeselectIOChannels(group);
        _eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Publish();

        // This resets IsSelected and IsOpen on any previously selected group before the new one
        // takes over.
        ClearGroupContext();
        _groupContext = group;
        group.IsSelected = true;
        group.IsOpen = true;
        SetGroupContext(group);

        _eventAggregator.GetEvent<GroupSelectedEvent>().Publish(group.Subject);
    }

    private void ClearGroupContext()
    {
        if (_groupContext == null) return;
        _groupContext.IsSelected = false;
        _groupContext.IsOpen = false;
        _groupContext = null;
        SetGroupContext(null);
    }

    private void SetGroupContext(GroupViewModel group)
    {
        // Only module tiles get the context; group tiles are left untouched.
        foreach (var tile in _moduleTiles.Values)
        {
            if (tile.InputDsp is InputDspViewModel input) input.GroupContext = group;
            foreach (var channel in tile.Channels) channel.GroupContext = group;
        }
    }

    #endregion

    /// <summary>
    /// Brings the top left of the placed tiles into view.
    /// </summary>
    private void ShowTiles()
    {
        // Example: tiles at (300, 200) and (500, 100) give OffsetX = 300 − SnapCellWidth and
        // OffsetY = 100 − SnapCellHeight. The two minimums may come from different tiles. With no
        // visible tile, the offsets stay unchanged.
        var placed = _items.Where(i => i.IsVisible).ToList();
        if (!placed.Any()) return;
        ViewSettings.OffsetX = placed.Min(i => i.X) - TuneViewGrid.SnapCellWidth;
        ViewSettings.OffsetY = placed.Min(i => i.Y) - TuneViewGrid.SnapCellHeight;
    }

    private void RefreshView()
    {
        // Example: devices are present but no tiles exist, so NoModuleConfigured is true and the
        // view becomes NoModulesFound.
        NoModules.NoDevicesFound = !_deviceSupervisors.AnyDevices;
        NoModules.NoModuleConfigured = _deviceSupervisors.AnyDevices && !_moduleTiles.Any();

        // Tiles on the canvas take precedence over the device flags.
        if (_moduleTiles.Any()) View = ExplorerViews.ModulesFound;
        else if (NoModules.NoDevicesFound) View = ExplorerViews.NoDevicesFound;
        else View = ExplorerViews.NoModulesFound;
    }

    public void Dispose()
    {
        // A second call does nothing.
        if (_isDisposed) return;
        _isDisposed = true;

        // These are removed even if Start never ran; removing a handler that was never attached
        // from a C# event does nothing.
        _modulesObserver.Physical.ModuleAdded -= Physical_ModuleAdded;
        _modulesObserver.Physical.ModuleRemoved -= Module_ModuleRemoved;
        _modulesObserver.Virtual.ModuleAdded -= Virtual_ModuleAdded;
        _modulesObserver.Virtual.ModuleRemoved -= Module_ModuleRemoved;
        foreach (var group in _groupsSupervisor.Groups.Values)
        {
            group.Activated -= Group_Activated;
            group.Deactivated -= Group_Deactivated;
        }
        _eventAggregator.GetEvent<BringInputChannelIntoFocusInTuneViewEvent>().Unsubscribe(BringInputIntoFocus);
        _eventAggregator.GetEvent<BringOutputChannelIntoFocusInTuneViewEvent>().Unsubscribe(BringOutputIntoFocus);

        // The keys are copied first, because the remove methods change the dictionaries. A tile
        // with a selected channel publishes the selection again as it is removed.
        _moduleTiles.Keys.ToList().ForEach(RemoveModuleTile);
        _groupTiles.Keys.ToList().ForEach(RemoveGroupTile);
    }
}
