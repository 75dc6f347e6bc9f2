/*
 * Presents one drive module as a draggable item on the tune grid. It builds one input view model
 * and one output channel view model per module output, choosing the output type from the device
 * architecture. The output channels are kept in sync with the module's route-added and
 * route-removed events. Drag moves are snapped to grid cells and written to the session, and
 * device-name changes are forwarded to bindings. Channels must be complete before the thumbnail
 * annotation and first/last flags run, and the route handlers are subscribed last and removed in
 * Dispose.
 */
using Prism.Events;
using Daltetia.Branding;
using Daltetia.Controls;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using Daltetia.TuneDriveModules.Profiling;
using Daltetia.Tune.Thumbnails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
  abstract class DriveModuleViewModelBase : ExplorerItemViewModelBase, IMovable, IDisposable
	{
		/// <summary>
		/// Held so the constructor can subscribe to its PropertyChanged and Dispose can unsubscribe
		/// from the same instance.
		/// </summary>
		readonly DevName _deviceName;
		readonly ISmoothedMetersProvider	_metersProvider;
		/// <summary>
		/// A new export is created for the constructor's loop and for each route-added event, and
		/// is disposed once that batch of observers has been created.
		/// </summary>
		readonly ExportFactory<IProtectionMeterObserversFactory> _protectionMeterObserverExportFactory;
		readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
		readonly IDriveModuleSessionInfo _sessionInfo;
		readonly DriveModuleThumbnailsAnnotatorProvider _thumbnailer;
		/// <summary>
		/// Set by the first Dispose call, so later calls skip the unsubscription.
		/// </summary>
		bool isDisposed;
		/// <summary>
		/// Read once in the constructor and used both there and in Subject_RouteAdded to pick the
		/// output view model type for each channel.
		/// </summary>
		readonly DeviceArchitecture _architecture;
		readonly Muteall _muteAll;
		readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// Fills Channels from module.Outputs in their enumeration order, then annotates
		/// thumbnails, sets the first/last flags, and only then subscribes to route events.
		/// </summary>
		protected DriveModuleViewModelBase(DriveModule module,
			                                 ISmoothedMetersProvider metersProvider,
			                                 ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
			                                 IDriveModuleSessionInfo sessionInfo,
			                                 DriveModuleThumbnailsAnnotatorProvider thumbnailAnnotator,
			                                 IEventAggregator eventAggregator,
			                                 ExportFactory<IProtectionMeterObserversFactory>	protectionMeterObserverExportFactory)
		{
			_protectionMeterObserverExportFactory = protectionMeterObserverExportFactory;
			_filterPolicyFactory									= filterPolicyFactory;
			_sessionInfo									= sessionInfo;
			_currentSize									= new Size(0, 0);
			_currentPosition							= new Point(0, 0);
			_metersProvider								= metersProvider;
			Channels											=	new ObservableCollection<OutputDspViewModelBase>();
			Subject												=	module;
			_thumbnailer									= thumbnailAnnotator;
			_deviceName										= Subject.SourceDevice.Layout.DeviceName;
			_deviceName.PropertyChanged += DeviceName_PropertyChanged;
			// Single requires exactly one Muteall entity in the layout; zero or several throws and
			// stops construction.
			_muteAll											= module.SourceDevice.Layout.UncategorizedEntities.OfType<Muteall>()?.Single();
			_eventAggregator							= eventAggregator;
			// If the input matches neither interface, InputDsp stays null; if it matches both, the
			// assignment below replaces this one.
			if (module.Input is IDanteDirectInputModel)
			{
				InputDsp = new DanteDirectInputViewModel(this, module, module.Input.Device);
			}
			if (module.Input is IInputDspModel)
			{
				InputDsp = new InputDspViewModel(this,
				                                 module,
				                                 metersProvider.FetchGainMeter(module.Input),
				                                 (IInputDspModel)module.Input,
				                                 _muteAll,
				                                 eventAggregator);
			}
			_architecture												= module.SourceDevice.DeviceInfo.Architecture;
			// Channels are collected in a local list first and added to the observable collection
			// together after the loop.
			var	channelsList										= new List<OutputDspViewModelBase>();
			using (var	protectionMeterExport			= protectionMeterObserverExportFactory.CreateExport())
			{
				module.Outputs.ToList().ForEach(o =>
				                                {
				                                	// Only Stamp08Series, Stamp10Series and Asc16
				                                	// produce a channel; an output on any other
				                                	// architecture gets no view model and does not
				                                	// appear in Channels.
				                                	if (_architecture == DeviceArchitecture.Stamp08Series
				                                	    || _architecture == DeviceArchitecture.Stamp10Series)
				                                	{
				                                		// Stamp channels take their two gain-reduction
				                                		// observers from the output's Values; Asc16 channels
				                                		// below take theirs from LimiterValues instead.
				                                		var	valuesProvider								= new EntityPickerProvider(o.Values);
				                                		var	protectionGR_Model						= valuesProvider.FetchOne<AmpProtectionGainReduction>();
				                                		var	driverGR_Model							= valuesProvider.FetchOne<DriverProtect>();
				                                		var	protectionGR_Observer				= protectionMeterExport.Value.Create(protectionGR_Model);
				                                		var	driverGR_Observer						= protectionMeterExport.Value.Create(driverGR_Model);
				                                		channelsList.Add(new StampOutputDspViewModel(this,
				                                		                                             module,
				                                		                                             o,
				                                		                                             _metersProvider.FetchGainMeter(o),
				                                		                                             _filterPolicyFactory,
				                                		                                             _muteAll,
				                                		                                             eventAggregator,
				                                		                                             protectionGR_Observer,
				                                		                                             driverGR_Observer));
				                                	}
				                                	if (_architecture == DeviceArchitecture.Asc16)
				                                	{
				                                		var	limiterValuesProvider				= new EntityPickerProvider(o.LimiterValues);
				                                		var	thermalGR_Model							= limiterValuesProvider.FetchOne<LimitThermalGainReduction>();
				                                		var	excursionGR_Model						= limiterValuesProvider.FetchOne<LimitExcursionGainReduction>();
				                                		var	thermalGR_Observer					= protectionMeterExport.Value.Create(thermalGR_Model);
				                                		var	excursionGR_Observer				= protectionMeterExport.Value.Create(excursionGR_Model);
				                                		channelsList.Add(new AscOutputDspViewModel(this,
				                                		                                           module,
				                                		                                           o,
				                                		                                           _metersProvider.FetchGainMeter(o),
				                                		                                           _filterPolicyFactory,
				                                		                                           _muteAll,
				                                		                                           eventAggregator,
				                                		                                           thermalGR_Observer,
				                                		                                           excursionGR_Observer));
				                                	}
				                                });
				Channels.AddRange(channelsList);
			}
			// Runs after Channels is filled so the annotator sees every output channel.
			_thumbnailer.Annotate(this);
			InitFirstAndLast();
			// Subscribed after the initial fill, so both handlers only ever see routes that change
			// after construction.
			Subject.RouteAdded											+= Subject_RouteAdded;
			Subject.RouteRemoved										+= Subject_RouteRemoved;
		}
    /// <summary>
    /// The commands have internal setters and are not assigned in this constructor.
    /// </summary>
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
      // A zero-length vector skips snapping, so a press without movement does not re-round the
      // position.
      if (vector.LengthSquared != 0)
      {
        SetClosestXYValue(vector.X, vector.Y);
      }
    }

		public override void Released()
		{
			// Stores the current X and Y without snapping; nothing is stored when there is no
			// session info.
			_sessionInfo?.SetPosition(X, Y);
		}

		public override void Released(double width, double height)
		{
			// A zero delta only rounds the current position to the grid before it is stored.
			SetClosestXYValue(0,0);
			_sessionInfo?.SetPosition(X, Y);
		}
		public ICommand ShowInputXOverCurveCommand { get; internal set; }

		/// <summary>
		/// Read through Subject on every access and never raised as a change notification here,
		/// unlike DeviceName.
		/// </summary>
		public string ModelName																=>	Subject.SourceDevice.DeviceInfo.OemModelName;
		/// <summary>
		/// Change notifications for this value come from DeviceName_PropertyChanged.
		/// </summary>
		public string DeviceName															=>	_deviceName.Value;
		public uint DeviceHandle															=>	Subject.SourceDevice.DeviceInfo.DeviceHandle;
		public InputChannelViewModelBase InputDsp									{	get;	}
		public ObservableCollection<OutputDspViewModelBase> Channels
																															{	get;	}
		public DriveModule Subject																{	get;	}
		/// <summary>
		/// Gives each channel IsFirst and IsLast flags from its place in Channels, for example A,
		/// B, C gives A first only, C last only, and B neither. With a single channel, that channel
		/// ends up both first and last, because the second block sees lastChannel == firstChannel.
		/// An empty list is left untouched.
		/// </summary>
		void InitFirstAndLast()
		{
			if (!Channels.Any())
			{
				return;
			}
			var	firstChannel																	= Channels.First();
			firstChannel.IsLast															= false;
			firstChannel.IsFirst														= true;
			var	lastChannel																		= Channels.Last();
			lastChannel.IsFirst														= lastChannel == firstChannel;
			lastChannel.IsLast															= true;
			// Every channel between the two ends is cleared, so a channel that used to be at an
			// end after an add or remove loses its old flag.
			Channels.Except(new[] { firstChannel,lastChannel }).ToList()
							.ForEach(i =>	{
								                 i.IsFirst									= false;
								                 i.IsLast										= false;
							               });
		}

		/// <summary>
		/// Adds the delta to the stored position, rounds it to the nearest cell multiple and
		/// subtracts 3. For example, with a cell width of 20, X 47 and delta 0: 47/20 = 2.35 rounds
		/// to 2, giving 40 - 3 = 37. Snapping 37 again gives 1.85, which rounds to 2, so the result
		/// stays 37.
		/// </summary>
		void SetClosestXYValue	(	double x,
															double y)
		{
			var	w																								= TuneViewGrid.SnapCellWidth;
			var	h																								= TuneViewGrid.SnapCellHeight;
			// Math.Round rounds exact halves to the even neighbour by default, so 2.5 cells rounds
			// to 2 and 3.5 rounds to 4.
			var	x1																							= (Math.Round((_currentPosition.X + x) / w) * w) - 3;
			var	y1																							= (Math.Round((_currentPosition.Y + y) / h) * h) - 3;
			// The stored position is updated before X and Y, so the next move starts from the
			// snapped value.
			_currentPosition.X																	= x1;
			_currentPosition.Y																	= y1;
			Y																						= y1;
			X																						= x1;
		}
		/// <summary>
		/// Left empty, so the base class's position updates have no effect here; X and Y change
		/// only through SetClosestXYValue.
		/// </summary>
		protected override void UpdatePosition(Point position)
		{
		}

		/// <summary>
		/// Re-raises the change under this view model's DeviceName so bindings refresh when the
		/// layout's device name changes.
		/// </summary>
		void DeviceName_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(DeviceName));
		}

		/// <summary>
		/// Finds the channel whose Subject is the removed output DSP, compared with ==, and tears
		/// it down on the GUI through SafeGuiInvoker.
		/// </summary>
		void Subject_RouteRemoved	(	object sender,
																OuputDspRemovedEventArgs e)
		{
			SafeGuiInvoker.TryInvoke(() =>
			                         {
				                         var outputDspVM											= this.Channels.FirstOrDefault(i =>	i.Subject == e.OutputDsp);
				                         if (outputDspVM != null)
				                         {
				                         	// The channel is taken out of the input's crossover
				                         	// thumbnail before it leaves Channels, so the
				                         	// thumbnail does not keep a removed channel.
				                         	if (outputDspVM.Parent.InputDsp is InputDspViewModel model)
				                         	{
				                         		model.XoverThumbnail?.Remove(outputDspVM);
				                         	}
				                         	Channels.Remove(outputDspVM);
				                         	// The channel is disposed only after it has been
				                         	// removed from the collection and the thumbnail.
				                         	outputDspVM.DisposeOf();
				                         }
				                         // Runs even when no matching channel was found, so the
				                         // flags are always recomputed.
				                         InitFirstAndLast();
			                         }, true);
		}

		/// <summary>
		/// Inserts a view model for the new output so that Channels stays ordered by ChannelNo,
		/// building it the same way as the constructor.
		/// </summary>
		void Subject_RouteAdded	(	object sender,
															OuputDspAddedEventArgs e)
		{
			SafeGuiInvoker.TryInvoke(() =>
			                         {
			                         	// This finds the first channel with a higher ChannelNo.
			                         	// With channels 1, 2, 4, adding 3 finds 4 at index 2 and
			                         	// inserts there, giving 1, 2, 3, 4. With no higher number,
			                         	// the new channel is appended. An equal number is not
			                         	// higher, so adding 2 to 1, 2, 4 gives 1, 2, 2, 4.
			                         	var currentIfExists											= Channels.FirstOrDefault(x => x.ChannelNo > e.OutputDsp.ChannelNo);
			                         	if (currentIfExists == null)
			                         	{
			                         		using (var protectionMeterExport			= _protectionMeterObserverExportFactory.CreateExport())
			                         		{
			                         			// As in the constructor, an architecture outside
			                         			// these checks adds nothing, but InitFirstAndLast
			                         			// still runs.
			                         			if (_architecture == DeviceArchitecture.Stamp08Series
			                         			    || _architecture == DeviceArchitecture.Stamp10Series)
			                         			{
			                         				var	valuesProvider					= new EntityPickerProvider(e.OutputDsp.Values);
			                         				var	protectionGR_Model			= valuesProvider.FetchOne<AmpProtectionGainReduction>();
			                         				var	driverGR_Model				= valuesProvider.FetchOne<DriverProtect>();
			                         				var	protectionGR_Observer	= protectionMeterExport.Value.Create(protectionGR_Model);
			                         				var	driverGR_Observer			= protectionMeterExport.Value.Create(driverGR_Model);
			                         				Channels.Add(new StampOutputDspViewModel(	this,
			                         				                                         Subject,
			                         				                                         e.OutputDsp,
			                         				                                         _metersProvider.FetchGainMeter(e.OutputDsp),
			                         				                                         _filterPolicyFactory,
			                         				                                         _muteAll,
			                         				                                         _eventAggregator,
			                         				                                         protectionGR_Observer,
			                         				                                         driverGR_Observer));
			                         				// Annotation is repeated after each insertion so
			                         				// thumbnails include the new channel.
			                         				_thumbnailer.Annotate(this);
			                         			}
			                         			if (_architecture == DeviceArchitecture.Asc16)
			                         			{
			                         				var	limiterValuesProvider				= new EntityPickerProvider(e.OutputDsp.LimiterValues);
			                         				var	thermalGR_Model							= limiterValuesProvider.FetchOne<LimitThermalGainReduction>();
			                         				var	excursionGR_Model						= limiterValuesProvider.FetchOne<LimitExcursionGainReduction>();
			                         				var	thermalGR_Observer					= protectionMeterExport.Value.Create(thermalGR_Model);
			                         				var	excursionGR_Observer				= protectionMeterExport.Value.Create(excursionGR_Model);
			                         				Channels.Add(	new AscOutputDspViewModel(this,
			                         				                                    Subject,
			                         				                                    e.OutputDsp,
			                         				                                    _metersProvider.FetchGainMeter(e.OutputDsp),
			                         				                                    _filterPolicyFactory,
			                         				                                    _muteAll,
			                         				                                    _eventAggregator,
			                         				                                    thermalGR_Observer,
			                         				                                    excursionGR_Observer));
			                         				_thumbnailer.Annotate(this);
			                         			}
			                         		}
			                         	}
			                         	else
			                         	{
			                         		using (var	protectionMeterExport			= _protectionMeterObserverExportFactory.CreateExport())
			                         		{
			                         			// The index is read before the insert, so the new
			                         			// channel takes that position and the existing one
			                         			// shifts one place later.
			                         			var	i															= Channels.IndexOf(currentIfExists);
			                         			if (_architecture == DeviceArchitecture.Stamp08Series
			                         			    || _architecture == DeviceArchitecture.Stamp10Series)
			                         			{
			                         				var	valuesProvider					= new EntityPickerProvider(e.OutputDsp.Values);
			                         				var	protectionGR_Model			= valuesProvider.FetchOne<AmpProtectionGainReduction>();
			                         				var	driverGR_Model				= valuesProvider.FetchOne<DriverProtect>();
			                         				var	protectionGR_Observer	= protectionMeterExport.Value.Create(protectionGR_Model);
			                         				var	driverGR_Observer			= protectionMeterExport.Value.Create(driverGR_Model);
			                         				Channels.Insert(i,	new StampOutputDspViewModel(this,
			                         				                                            Subject,
			                         				                                            e.OutputDsp,
			                         				                                            _metersProvider.FetchGainMeter(e.OutputDsp),
			                         				                                            _filterPolicyFactory,
			                         				                                            _muteAll,
			                         				                                            _eventAggregator,
			                         				                                            protectionGR_Observer,
			                         				                                            driverGR_Observer));
			                         				_thumbnailer.Annotate(this);
			                         			}
			                         			if (_architecture == DeviceArchitecture.Asc16)
			                         			{
			                         				var	limiterValuesProvider				= new EntityPickerProvider(e.OutputDsp.LimiterValues);
			                         				var	thermalGR_Model							= limiterValuesProvider.FetchOne<LimitThermalGainReduction>();
			                         				var	excursionGR_Model						= limiterValuesProvider.FetchOne<LimitExcursionGainReduction>();
			                         				var	thermalGR_Observer					= protectionMeterExport.Value.Create(thermalGR_Model);
			                         				var	excursionGR_Observer				= protectionMeterExport.Value.Create(excursionGR_Model);
			                         				Channels.Insert(i,	new AscOutputDspViewModel(	this,
			                         				                                Subject,
			                         				                                e.OutputDsp,
			                         				                                _metersProvider.FetchGainMeter(e.OutputDsp),
			                         				                                _filterPolicyFactory,
			                         				                                _muteAll,
			                         				                                _eventAggregator,
			                         				                                thermalGR_Observer,
			                         				                                excursionGR_Observer));
			                         				_thumbnailer.Annotate(this);
			                         			}
			                         		}
			                         	}
			                         	// Flags are recomputed after any insertion, because the
			                         	// new channel may now be first or last.
			                         	InitFirstAndLast();
			                         }, true);
		}
	  #region Dispose Pattern

	  /// <summary>
	  /// Unsubscribes from the device name and both route events only when called with disposing
	  /// true, and runs at most once per instance.
	  /// </summary>
	  protected virtual void Dispose(bool disposing)
	  {
		  if(!this.isDisposed) {
		    if(disposing) {
			    _deviceName.PropertyChanged										-= DeviceName_PropertyChanged;
			    Subject.RouteAdded														-= Subject_RouteAdded;
			    Subject.RouteRemoved													-= Subject_RouteRemoved;
		    }
		    this.isDisposed= true;
		  }
	  }
	  public void Dispose()
	  {
		  Dispose(true);
		  // Tells the runtime that no finalizer call is needed once the object has been disposed
		  // explicitly.
		  GC.SuppressFinalize(this);
	  }// eom
	  #endregion

  }
}
