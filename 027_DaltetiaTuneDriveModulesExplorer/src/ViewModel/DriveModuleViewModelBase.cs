/*
 * Builds the explorer view model for one drive module, with one input view model and an ordered
 * list of output channel view models. The constructor resolves the device architecture, creates
 * the input and output view models, annotates thumbnails and computes the first and last flags.
 * Only then does it subscribe to the module's route events. Those handlers add or remove channels
 * on the GUI thread and redo the annotation and flags. Dragging snaps the position to the grid,
 * and release stores it in the session info. Dispose detaches the handlers the constructor
 * attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Daltetia.Data;
using Daltetia.Security;
using Daltetia.Branding;
using Prism.Events;
using Daltetia.Tune.Thumbnails;
using Daltetia.Diagnostics;
using System.Windows.Controls;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{

  abstract class DriveModuleViewModelBase : ExplorerItemViewModelBase, IMovable, IDisposable
  {
    private readonly DevName _deviceName;
    private readonly ISmoothedMetersProvider _metersProvider;
    private readonly ExportFactory<IProtectionMeterObserversFactory> _protectionMeterObserverExportFactory;
    private readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
    private readonly IDriveModuleSessionInfo _sessionInfo;
    private readonly DriveModuleThumbnailsAnnotatorProvider _thumbnailer;
    private bool isDisposed;
    /// <summary>
    /// Resolved once in the constructor from the model number and architecture; CreateOutputChannel
    /// uses it to choose which output view model to build.
    /// </summary>
    private readonly DeviceArchitecture _architecture;
    private readonly ExportFactory<IAppendDeviceInfoToExceptionDataProvider> _deviceInfoAppender;
    /// <summary>
    /// The module layout must hold exactly one Muteall, because Single() throws otherwise; the
    /// input and every output view model receive this one instance.
    /// </summary>
    private readonly Muteall _muteAll;
    private readonly IEventAggregator _eventAggregator;

    protected DriveModuleViewModelBase(DriveModule module, ISmoothedMetersProvider metersProvider, ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, IDriveModuleSessionInfo sessionInfo, DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotator, IEventAggregator eventAggregator, ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserverExportFactory, ExportFactory<IAppendDeviceInfoToExceptionDataProvider> deviceInfoAppender)
    {
      _protectionMeterObserverExportFactory = protectionMeterObserverExportFactory;
      _deviceInfoAppender = deviceInfoAppender;
      _filterPolicyFactory = filterPolicyFactory;
      _sessionInfo = sessionInfo;
      _currentSize = new Size(0, 0);
      _currentPosition = new Point(0, 0);

      _metersProvider = metersProvider;
      Channels = new ObservableCollection<OutputDspViewModelBase>();
      Subject = module;
      _thumbnailer = thumbnailAnnotator;

      _deviceName = Subject.SourceDevice.Layout.DeviceName;
      _deviceName.PropertyChanged += DeviceName_PropertyChanged;

      _muteAll = module.SourceDevice.Layout.UncategorizedEntities.OfType<Muteall>().Single();
      _eventAggregator = eventAggregator;

      _architecture = DeviceArchitectureResolver.Resolve(module.SourceDevice.DeviceInfo.ModelNo, module.SourceDevice.DeviceInfo.Architecture);

      // If the input matches both checks, the second assignment wins; if it matches neither,
      // InputDsp stays null.
      if (module.Input is IDanteDirectInputModel)
      {
        InputDsp = new DanteDirectInputViewModel(this, module, module.Input.Device);
      }

      if (module.Input is IInputDspModel)
      {
        InputDsp = new InputDspViewModel(this, module, metersProvider.FetchGainMeter(module.Input), (IInputDspModel)module.Input, _muteAll, eventAggregator);
      }

      var channels = new List<OutputDspViewModelBase>();
      // The protection meter factory export lives only while the initial channels are built and is
      // disposed afterwards.
      using (var protectionMeters = protectionMeterObserverExportFactory.CreateExport())
      {
        foreach (var output in module.Outputs.ToList())
        {
          channels.Add(CreateOutputChannel(output, protectionMeters.Value));
        }
        Channels.AddRange(channels);
      }

      _thumbnailer.Annotate(this);
      InitFirstAndLast();
      // Subscribed after Channels, thumbnails and flags are complete, so the handlers never see a
      // half-built list.
      Subject.RouteAdded += Subject_RouteAdded;
      Subject.RouteRemoved += Subject_RouteRemoved;
    }

    public ICommand MultiSelectOutputDspCommand { get; internal set; }

    public ICommand SelectOutputDspCommand { get; internal set; }

    public ICommand SelectInputDspCommand { get; internal set; }

    public ICommand MultiSelectInputDspCommand { get; internal set; }

    public ICommand ShowOutputEqCurveCommand { get; internal set; }
    public ICommand ShowOutputXOverCurveCommand { get; internal set; }

    public ICommand ShowInputEqCurveCommand { get; internal set; }

    public BringDeviceIntoFocusInDeviceSetupViewCommand ShowDeviceCommand { get; internal set; }

    public override void Move(Vector vector, double width, double height)
    {
      // A zero-length vector leaves the position as it is.
      if (vector.LengthSquared != 0)
      {
        SetClosestXYValue(vector.X, vector.Y);
      }
    }

    public override void Released()
    {
      // Both dependencies may be null; a drag release publishes the drop event and then saves the
      // snapped X and Y.
      _eventAggregator?.GetEvent<ModuleDroppedEvent>().Publish(this);
      _sessionInfo?.SetPosition(X, Y);
    }

    /// <summary>
    /// Unlike Released(), this overload publishes no drop event; it snaps from the stored position
    /// with no offset and saves it.
    /// </summary>
    public override void Released(double width, double height)
    {
      //snaps back to closest pos increment
      SetClosestXYValue(0, 0);
      _sessionInfo?.SetPosition(X, Y);
    }

    
    public ICommand ShowInputXOverCurveCommand { get; internal set; }

    public string ModelName { get { return Subject.SourceDevice.DeviceInfo.OemModelName; } } 
    public string DeviceName { get { return _deviceName.Value; } }
    public uint DeviceHandle { get { return Subject.SourceDevice.DeviceInfo.DeviceHandle; } }
    public InputChannelViewModelBase InputDsp { get; }

    public ObservableCollection<OutputDspViewModelBase> Channels { get; }

    public DriveModule Subject { get; }

    /// <summary>
    /// Resets the flags on every channel. With channels A, B, C: A gets IsFirst, C gets IsLast and
    /// B gets neither. With one channel, first and last are the same object, so it gets both flags.
    /// </summary>
    void InitFirstAndLast()
    {
      if (!Channels.Any()) return;

      //reset routing flags
      var first = Channels.First();
      first.IsLast = false;
      first.IsFirst = true;

      var last = Channels.Last();
      last.IsFirst = ReferenceEquals(last, first);
      last.IsLast = true;

      Channels.Except(new[] { first, last }).ToList().ForEach(i => { i.IsFirst = false; i.IsLast = false; });
    }

    /// <summary>
    /// The offset is added to the last snapped position, not to the raw drag start. Example with a
    /// cell width of 20: stored X 97 plus x 10 gives Round(107/20)=5, so 100 - 3 = 97. Calling
    /// again with 0 gives Round(4.85)=5, which is 97 again, so snapping is stable. Math.Round
    /// rounds midpoints to even by default.
    /// </summary>
    private void SetClosestXYValue(double x, double y)
    {
      var cellWidth = TuneViewGrid.SnapCellWidth;
      var cellHeight = TuneViewGrid.SnapCellHeight;

      var xAdj = System.Math.Round((_currentPosition.X + x) / cellWidth) * cellWidth;
      var yAdj = System.Math.Round((_currentPosition.Y + y) / cellHeight) * cellHeight;

      var xx = xAdj + -3;
      var yy = yAdj + -3;

      _currentPosition.X = xx;
      _currentPosition.Y = yy;
      Y = yy; X = xx;
    }


    protected override void UpdatePosition(Point position)
    {
    }

    void DeviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      RaisePropertyChanged("DeviceName");
    }

    /// <summary>
    /// Runs through SafeGuiInvoker so the bound ObservableCollection is changed from that invoker's
    /// context.
    /// </summary>
    void Subject_RouteRemoved(object sender, OuputDspRemovedEventArgs e)
    {
      SafeGuiInvoker.TryInvoke(() =>
      {
        // Matches the removed DSP model to its view model by reference.
        var toRemove = Channels.FirstOrDefault(i => i.Subject == e.OutputDsp);
        if (toRemove != null)
        {
          // The channel is removed from its parent's crossover thumbnail only when the input is an
          // InputDspViewModel; a Dante direct input has none.
          var vm = toRemove.Parent.InputDsp as InputDspViewModel;
          vm?.XoverThumbnail?.Remove(toRemove);
          Channels.Remove(toRemove);
          toRemove.DisposeOf();
        }
        // Runs even when no channel matched, so the flags are recomputed anyway.
        InitFirstAndLast();
      }, true);
    }

    void Subject_RouteAdded(object sender, OuputDspAddedEventArgs e)
    {
      SafeGuiInvoker.TryInvoke(() =>
      {
        OutputDspViewModelBase newchannel;
        using (var protectionMeters = _protectionMeterObserverExportFactory.CreateExport())
        {
          newchannel = CreateOutputChannel(e.OutputDsp, protectionMeters.Value);
        }

        // Inserts before the first channel with a higher number, which keeps the list ascending
        // when it already is. Example: with channels 1, 2 and 4, adding 3 puts it before 4. Adding
        // 5 matches nothing and appends. A duplicate number goes after the existing one.
        var channelAt = Channels.FirstOrDefault(x => x.ChannelNo > e.OutputDsp.ChannelNo);
        if (channelAt == null)
        {
          Channels.Add(newchannel);
        }
        else
        {
          Channels.Insert(Channels.IndexOf(channelAt), newchannel);
        }

        // Thumbnails and flags are redone because the new channel can change the first and last
        // positions.
        _thumbnailer.Annotate(this);
        InitFirstAndLast();
      }, true);
    }

    OutputDspViewModelBase CreateOutputChannel(IOutputDspModel output, IProtectionMeterObserversFactory protectionMeters)
    {
      try
      {
        // Stamp and Whitechip share one view with amplifier and driver protection meters; Asc reads
        // its limiter values instead.
        switch (_architecture)
        {
          case DeviceArchitecture.Stamp:
          case DeviceArchitecture.Whitechip:
            {
              var outputPicker = new EntityPickerProvider(output.Values);
              var ampProtection = outputPicker.FetchOne<AmpProtectionGainReduction>();
              var driverProtection = outputPicker.FetchOne<DriverProtect>();

              return new StampOutputDspViewModel(this, Subject, output, _metersProvider.FetchGainMeter(output), _filterPolicyFactory, _muteAll, _eventAggregator, protectionMeters.Create(ampProtection, _architecture), protectionMeters.Create(driverProtection, _architecture));
            }
          case DeviceArchitecture.Asc:
            {
              // Asc reads LimiterValues, while the other branch reads Values.
              var outputPicker = new EntityPickerProvider(output.LimiterValues);
              var thermalLimiter = outputPicker.FetchOne<LimitThermalGainReduction>();
              var excursionLimiter = outputPicker.FetchOne<LimitExcursionGainReduction>();

              return new AscOutputDspViewModel(this, Subject, output, _metersProvider.FetchGainMeter(output), _filterPolicyFactory, _muteAll, _eventAggregator, protectionMeters.Create(thermalLimiter, _architecture), protectionMeters.Create(excursionLimiter, _architecture));
            }
          default:
            // This exception is caught by the handler below, so it also gets the device identity
            // attached.
            throw new InvalidOperationException($"No output channel view is defined for architecture {_architecture}");
        }
      }
      catch (InvalidOperationException ex)
      {
        AppendDeviceIdentity(ex, output);
        throw;
      }
    }

    /// <summary>
    /// Creates and disposes an appender export on each call. It adds the device details under the
    /// "device" label, then the channel number under "ChannelNo" in ex.Data.
    /// </summary>
    private void AppendDeviceIdentity(Exception ex, IOutputDspModel output)
    {
      using (var appender = _deviceInfoAppender.CreateExport())
      {
        appender.Value.Append(Subject.SourceDevice, ex, "device");
      }

      ex.Data["ChannelNo"] = output.ChannelNo;
    }

    protected virtual void Dispose(bool disposing)
    {
      // The flag makes repeated calls do nothing, so the handlers are never detached twice.
      if (!isDisposed)
      {
        if (disposing)
        {
          // These undo the three subscriptions made in the constructor, so the device name and
          // module stop holding handlers on this view model.
          _deviceName.PropertyChanged -= DeviceName_PropertyChanged;
          Subject.RouteAdded -= Subject_RouteAdded;
          Subject.RouteRemoved -= Subject_RouteRemoved;
        }
        isDisposed = true;
      }
    }

    public void Dispose()
    {
      // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
