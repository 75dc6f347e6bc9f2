/*
 * Presents one output channel of a drive module as bindable properties, backed by entities picked
 * from the channel's value set and by a mute-all model shared with other channels. The constructor
 * fetches each entity, hooks its PropertyChanged and subscribes to selection and relative-mode
 * events; the entity handlers re-raise this view model's own property names through the GUI
 * invokers. Writes to gain, delay, mute and polarity go through the Apply methods. Those methods
 * write to every cached channel while multi-select mode is on, and only to this channel otherwise.
 * Multi-select state is built and cleared by the selection events, and Dispose detaches every
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using ExportFactory = System.ComponentModel.Composition.ExportFactory<Daltetia.Host.Infrastructure.ValueFilterPolicyFactoryProvider>;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
	/// <summary>
	/// The debugger shows Name and ChannelTitle without surrounding quotes.
	/// </summary>
	[DebuggerDisplay("{Name,nq}, {ChannelTitle,nq}")]
	internal sealed class StampOutputDspViewModel : OutputDspViewModelBase
	{
		private readonly AmpClip _ampClipping;
		/// <summary>
		/// Kept in a field because the lambda that wraps the async handler has to be removed in
		/// Dispose with this exact delegate instance; a fresh lambda there would not match and
		/// would leave the subscription attached.
		/// </summary>
		private readonly PropertyChangedEventHandler _ampClippingChangedHandler;
		private readonly AmpCurrent _currentDrawModel;
		private readonly double _delayDistance;
		private readonly IDoubleFilterPolicy _delayTimeFilter;
		private readonly OutputDelayTime _delayTimeSubject;
		private readonly MeterLevel _gainMeter;
		private readonly DelayTimeDisplayConverter _displayDelayTimeConverter;
		private readonly IDoubleFilterPolicy _gainFilter;
		private readonly OutputGain _gainSubject;
		private readonly OutputHideDelay _hideDelay;
		private readonly OutputHideGain _hideGain;
		private readonly OutputHidePolarity _hidePolarity;
		private readonly DriverImpedance _impedanceModel;
		private readonly OutputMute _mute;
		private readonly Muteall _muteAll;
		private readonly InfoBandName _nameSubject;
		private readonly OutputPolarity _polaritySubject;
		private readonly OutputChannelTitleFormatter _titleFormatter;
		private string _channelTitle;
		private string _displayDelayTime;
		private bool _isDisposed;
		/// <summary>
		/// Set only from the relative gain deadband payload and reset to false whenever
		/// multi-select mode changes.
		/// </summary>
		private bool _relativeGainLimited;
		private bool _isRelativeMode;
		private bool _isCurrentlyInMultiSelectMode;
		private double _preParsedGain;

		// Multi-select caches
		private IReadOnlyList<OutputMute> _multiSelectedMutes = Array.Empty<OutputMute>();
		/// <summary>
		/// The four caches are filled in one loop, one entry per selected channel and in the same
		/// order, so they always have equal counts. Empty arrays mean no multi-selection, and the
		/// Apply methods then fall back to this channel's own entities.
		/// </summary>
		private IReadOnlyList<OutputGain> _multiSelectedGains = Array.Empty<OutputGain>();
		private IReadOnlyList<OutputPolarity> _multiSelectedPolarities = Array.Empty<OutputPolarity>();
		private IReadOnlyList<OutputDelayTime> _multiSelectedDelays = Array.Empty<OutputDelayTime>();

		/// <summary>
		/// Order matters here: the entities must be fetched before the dial cursors and filters are
		/// built from their quantised values, and the meter limits must be set before
		/// IsVxLimiterActive is first computed.
		/// </summary>
		public StampOutputDspViewModel(DriveModuleViewModelBase parent, DriveModule module, IOutputDspModel subject, ISmoothedMeterLevel gainMeterSubject,
			ExportFactory filterPolicyFactory, Muteall muteAll, IEventAggregator eventAggregator, IProtectionMeterObserver ampProtectionGainReductionMeterObserver, IProtectionMeterObserver driverProtectMeterObserver ) : base(parent, module, subject)
		{
			_gainMeterSubject = gainMeterSubject;
			_eventAggregator = eventAggregator;
			LoadedCommand = new DelegateCommand(() =>
			{
			});
			UnLoadedCommand = new DelegateCommand(() =>
			{
			});

			// The callback stores the new title and raises ChannelTitle whenever the formatter
			// reports one.
			_titleFormatter = new OutputChannelTitleFormatter(subject, string.Empty, t =>
			{
				_channelTitle = t;
				RaisePropertyChanged(nameof(ChannelTitle));
			});
			// Seeds the cached title from the formatter's current Title so ChannelTitle has a
			// value before any callback runs.
			_channelTitle = _titleFormatter.Title;

			var factory = new EntityPickerProvider(Subject.Values);

			_ampClipping = factory.FetchOne<AmpClip>();
			_ampClippingChangedHandler = async (s, e) => await AmpClipping_PropertyChanged(s, e);
			_ampClipping.PropertyChanged += _ampClippingChangedHandler;

			_hidePolarity = factory.FetchOne<OutputHidePolarity>();
			_hidePolarity.PropertyChanged += HidePolarity_PropertyChanged;

			_hideGain = factory.FetchOne<OutputHideGain>();
			_hideGain.PropertyChanged += HideGain_PropertyChanged;

			_hideDelay = factory.FetchOne<OutputHideDelay>();
			_hideDelay.PropertyChanged += HideDelay_PropertyChanged;

			_nameSubject = factory.FetchOne<InfoBandName>();
			_nameSubject.PropertyChanged += NameSubject_PropertyChanged;
			// The cast throws if the name entity's constraint is not an EntityLegalRange; the int
			// cast truncates, so an upper bound of 32.0 gives MaxNameLength 32.
			var range = (EntityLegalRange)_nameSubject.Contraints;
			MaxNameLength = (int)range.RealUpper;

			_mute = factory.FetchOne<OutputMute>();
			_mute.PropertyChanged += Mute_PropertyChanged;

			// _muteAll handled by injected model
			_muteAll = muteAll;
			// Unlike the other entities, this one is injected rather than picked from this
			// channel's values.
			_muteAll.PropertyChanged += MuteAll_PropertyChanged;

			_polaritySubject = factory.FetchOne<OutputPolarity>();
			_polaritySubject.PropertyChanged += PolaritySubject_PropertyChanged;

			_gainSubject = factory.FetchOne<OutputGain>();
			// The cursor reads the live gain through the lambda and writes through ApplyGain, so
			// dial moves also reach every multi-selected channel. Situate positions it at the
			// current value.
			GainDialCursor = new DoubleDialCursorProvider(_gainSubject.QuantisedValues, () => _gainSubject.Value, ApplyGain);
			GainDialCursor.Situate();
			// One export supplies both the gain and delay filters. It is disposed only after the
			// second Create call at the end of the delay setup.
			var filterPolicyLifetime = filterPolicyFactory.CreateExport();
			_gainFilter = filterPolicyLifetime.Value.Create(_gainSubject.QuantisedValues);
			_gainSubject.PropertyChanged += GainSubject_PropertyChanged;
			var meterLimits = new GainMeterDisplayConfiguration();
			MinGainMeterLevel = meterLimits.Minimum;
			MaxGainMeterLevel = meterLimits.Maximum;

			_delayTimeSubject = factory.FetchOne<OutputDelayTime>();
			DelayTimeCursor = new DoubleDialCursorProvider(_delayTimeSubject.QuantisedValues, () => _delayTimeSubject.Value, ApplyDelayTime);
			DelayTimeCursor.Situate();
			_delayTimeSubject.PropertyChanged += DelayTimeSubject_PropertyChanged;
			_delayTimeFilter = filterPolicyLifetime.Value.Create(_delayTimeSubject.QuantisedValues);
			filterPolicyLifetime.Dispose();

			_impedanceModel = factory.FetchOne<DriverImpedance>();
			_impedanceModel.PropertyChanged += ImpedanceModel_PropertyChanged;

			_currentDrawModel = factory.FetchOne<AmpCurrent>();
			_currentDrawModel.PropertyChanged += CurrentDrawModel_PropertyChanged;

			_gainMeter = factory.FetchOne<MeterLevel>();
			_gainMeter.PropertyChanged += GainMeter_PropertyChanged;
			// The comparison is strict: a meter value equal to MaxGainMeterLevel does not count as
			// limiter activity.
			IsVxLimiterActive = ( _gainMeter.Value > MaxGainMeterLevel );

			_displayDelayTimeConverter = new DelayTimeDisplayConverter();
			RefreshDisplayDelayTime();
			// This is a static event, so it holds a reference to this instance until Dispose
			// removes the handler.
			CurrentSessionConfiguration.StaticPropertyChanged += SessionPropertyChanged;

			this.DeviceBrandId = module.SourceDevice.DeviceInfo.OemBrandId;
			this.AmpProtectionGainReductionMeter = ampProtectionGainReductionMeterObserver;
			this.DriverProtectMeter = driverProtectMeterObserver;

			_eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>()
				.Subscribe(MultiOutputChannelsSelectedChanged, ThreadOption.UIThread);
			_eventAggregator.GetEvent<NoDriveModuleSelectionEvent>()
				.Subscribe(NoOutputChannelSelected, ThreadOption.UIThread);
			_eventAggregator.GetEvent<OutputChannelSelectedEvent>()
				.Subscribe(SingleOutputChannelSelected, ThreadOption.UIThread);
			_eventAggregator.GetEvent<RelativeModeEnabled>()
				.Subscribe(RelativeModeChanged, ThreadOption.UIThread, true);
		}

		/// <summary>
		/// Raises IsVxLimiterActive only when the meter crosses the limit. With a maximum of 0, a
		/// move from -3 to 1 flips it to true and notifies, while a later move from 1 to 2 changes
		/// nothing. Notification is manual because the property's setter raises nothing.
		/// </summary>
		private void GainMeter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MeterLevel.Value))
			{
				var NewVal = (_gainMeter.Value > MaxGainMeterLevel);
				if (NewVal != IsVxLimiterActive)
				{
					this.IsVxLimiterActive = NewVal;
					//Invoke on the GUI
					SafeGuiInvoker.InvokeAsync(() => RaisePropertyChanged(nameof(IsVxLimiterActive)));
				}
			}
		}

		public ISmoothedMeterLevel SmoothedMeterLevel => _gainMeterSubject;

		/// <summary>
		/// Leaving multi-select mode through the property setter also detaches any relative gain
		/// deadband observer.
		/// </summary>
		private void NoOutputChannelSelected()
		{
			ClearMultiSelectedEntities();
			IsCurrentlyInMultiSelectMode = false;
		}

		private void SingleOutputChannelSelected(OutputChannelSelectedEventPayload payload)
		{
			ClearMultiSelectedEntities();
			IsCurrentlyInMultiSelectMode = false;
		}

		/// <summary>
		/// The list is built once because the sequence is read twice, by the search for this
		/// channel and by the caching. If this channel is not among the selected channels, it drops
		/// out of multi-select mode. Otherwise it caches every selected channel's entities and
		/// switches to the deadband observer that came with its own entry.
		/// </summary>
		private void MultiOutputChannelsSelectedChanged(IEnumerable<Tuple<DriveModule, IOutputDspModel, IRelativeDeadbandObserver<RelativeGainDeadband>>> devices)
		{
			var selectedDevices = devices.ToList();
			var currentModel = selectedDevices.FirstOrDefault(t => ReferenceEquals(t.Item2, Subject));
			if (currentModel == null)
			{
				ClearMultiSelectedEntities();
				IsCurrentlyInMultiSelectMode = false;
				return;
			}

			// The cached entities include this channel's own, so multi-select writes update it
			// together with the others.
			CacheMultiSelectedEntities(selectedDevices.Select(t => t.Item2));
			IsCurrentlyInMultiSelectMode = true;
			// Detaching the previous observer first keeps RelativeGainLimitChanged from being
			// attached twice when the selection changes while already in multi-select mode.
			UnsubscribeRelativeGainDeadbandObserver();

			var observer = currentModel.Item3;
			if (observer != null)
			{
				_relativeGainDeadbandObserver = observer;
				_relativeGainDeadbandObserver.RelativeDeadbandChanged += RelativeGainLimitChanged;
			}
		}

		/// <summary>
		/// The fields are replaced only after the loop finishes, so if a fetch throws partway, the
		/// earlier caches stay as they were.
		/// </summary>
		private void CacheMultiSelectedEntities(IEnumerable<IOutputDspModel> channels)
		{
			var mutes = new List<OutputMute>();
			var gains = new List<OutputGain>();
			var polarities = new List<OutputPolarity>();
			var delays = new List<OutputDelayTime>();

			foreach (var channel in channels)
			{
				var factory = new EntityPickerProvider(channel.Values);
				mutes.Add(factory.FetchOne<OutputMute>());
				gains.Add(factory.FetchOne<OutputGain>());
				polarities.Add(factory.FetchOne<OutputPolarity>());
				delays.Add(factory.FetchOne<OutputDelayTime>());
			}

			_multiSelectedMutes = mutes;
			_multiSelectedGains = gains;
			_multiSelectedPolarities = polarities;
			_multiSelectedDelays = delays;
		}

		private void ClearMultiSelectedEntities()
		{
			_multiSelectedMutes = Array.Empty<OutputMute>();
			_multiSelectedGains = Array.Empty<OutputGain>();
			_multiSelectedPolarities = Array.Empty<OutputPolarity>();
			_multiSelectedDelays = Array.Empty<OutputDelayTime>();
		}

		/// <summary>
		/// Multi-select writes need both the mode flag and a non-empty cache. In relative mode the
		/// dial's offset from this channel's current gain is added to each channel: with this
		/// channel at 2 and the dial at 5, the delta is 3, so a channel at -4 becomes -1. A zero
		/// delta returns without writing anything. Without relative mode every selected channel
		/// gets the same absolute value.
		/// </summary>
		private void ApplyGain(double value)
		{
			if (_isCurrentlyInMultiSelectMode && _multiSelectedGains.Count > 0)
			{
				if (_isRelativeMode)
				{
					// In relative mode, the change of the dial against this channel's value
					// is applied on top of each channel's current value.
					var delta = value - _gainSubject.Value;
					if (delta == 0) return;
					foreach (var gain in _multiSelectedGains)
						gain.Value += delta;
				}
				else
				{
					// Non-relative: value is absolute target, set directly.
					foreach (var gain in _multiSelectedGains)
						gain.Value = value;
				}
			}
			else
			{
				_gainSubject.Value = value;
			}
		}

		/// <summary>
		/// Delay, mute and polarity have no relative mode; in multi-select each selected channel
		/// receives the same value.
		/// </summary>
		private void ApplyDelayTime(double value)
		{
			if (_isCurrentlyInMultiSelectMode && _multiSelectedDelays.Count > 0)
			{
				foreach (var delay in _multiSelectedDelays)
					delay.Value = value;
			}
			else
			{
				_delayTimeSubject.Value = value;
			}
		}

		private void ApplyMute(bool value)
		{
			if (_isCurrentlyInMultiSelectMode && _multiSelectedMutes.Count > 0)
			{
				foreach (var mute in _multiSelectedMutes)
					mute.Value = value;
			}
			else
			{
				_mute.Value = value;
			}
		}

		private void ApplyPolarity(bool value)
		{
			if (_isCurrentlyInMultiSelectMode && _multiSelectedPolarities.Count > 0)
			{
				foreach (var polarity in _multiSelectedPolarities)
					polarity.Value = value;
			}
			else
			{
				_polaritySubject.Value = value;
			}
		}

		private void RelativeModeChanged(bool e) => IsRelativeMode = e;

		/// <summary>
		/// Both values come straight from the payload of the observer attached during
		/// multi-selection.
		/// </summary>
		private void RelativeGainLimitChanged(object sender, RelativeGainDeadband e)
		{
			this.RelativeGainLimited = e.RelativeGainDeadbandEnabled;
			this.PreParsedGain = e.PreParsedGain;
		}

		public string ChannelTitle => _channelTitle;
		public double CurrentDraw => _currentDrawModel.Value;
		public DoubleDialCursorProvider DelayTimeCursor { get; }

		public string DisplayDelayTime
		{
			get => _displayDelayTime;
			set
			{
				// The typed text is turned into milliseconds using the session's current display
				// units and ambient temperature. The filter then parses that figure before it is
				// applied.
				var parsedInMilliseconds = _displayDelayTimeConverter.ConvertToMilliseconds(value, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), CurrentSessionConfiguration.AmbientTemperature);
				var outputDelay = _delayTimeFilter.Parse(parsedInMilliseconds);
				ApplyDelayTime(outputDelay);

				// The stored text is rebuilt from the filtered value rather than kept as typed, so
				// the field shows what was actually applied in the current units.
				SetProperty(ref _displayDelayTime, _displayDelayTimeConverter.ConvertToUserSpecifiedUnits(outputDelay, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), CurrentSessionConfiguration.AmbientTemperature));
			}
		}

		public double Gain
		{
			get => _gainSubject.Value;

			// Only typed gain passes through the filter. The dial cursor calls ApplyGain directly
			// with values it takes from the quantised set.
			set => ApplyGain(_gainFilter.Parse(value));
		}

		public bool RelativeGainLimited
		{
			get => _relativeGainLimited;
			set => SetProperty(ref _relativeGainLimited, value);
		}

		public double PreParsedGain
		{
			get => _preParsedGain;
			set => SetProperty(ref _preParsedGain, value);
		}

		public bool IsRelativeMode
		{
			get => _isRelativeMode;
			set => SetProperty(ref _isRelativeMode, value);
		}

		/// <summary>
		/// Setting the current value does nothing. Any real change clears RelativeGainLimited, and
		/// a change to false also detaches the deadband observer.
		/// </summary>
		public bool IsCurrentlyInMultiSelectMode
		{
			get => _isCurrentlyInMultiSelectMode;
			set
			{
				if (_isCurrentlyInMultiSelectMode == value) return;
				if (!value) UnsubscribeRelativeGainDeadbandObserver();
				_isCurrentlyInMultiSelectMode = value;
				RelativeGainLimited = false;
				RaisePropertyChanged();
			}
		}

		public DoubleDialCursorProvider GainDialCursor { get; }
		public double Impedance => _impedanceModel.Value;
		public bool IsClipping => _ampClipping.Value;
		/// <summary>
		/// The setter raises no notification; GainMeter_PropertyChanged raises it when the value
		/// changes.
		/// </summary>
		public bool IsVxLimiterActive { get; private set; }
		public int IsDelayHidden => _hideDelay.Value;
		public int IsGainHidden => _hideGain.Value;
		public bool IsMuteAll => _muteAll.Value;

		public bool IsMuted
		{
			get => _mute.Value;
			set => ApplyMute(value);
		}

		public int IsPolarityHidden => _hidePolarity.Value;
		public ICommand LoadedCommand { get; }
		public int MaxNameLength { get; }
		public double MinAmpProtectMeter { get; }
		public double MinGainMeterLevel { get; }
		public double MaxGainMeterLevel { get; }
		/// <summary>
		/// The channel's own mute takes precedence: if IsMuted is false and mute-all is on, the
		/// result is MuteAll; if both are on, it is StandardMuteOn.
		/// </summary>
		public MuteState MuteState => IsMuted ? MuteState.StandardMuteOn : _muteAll.Value ? MuteState.MuteAll : MuteState.StandardMuteOff;

		public string Name
		{
			get => _nameSubject.Value;
			// Name has no multi-select path, so renaming only ever affects this channel.
			set => _nameSubject.Value = value;
		}

		public bool Polarity
		{
			get => _polaritySubject.Value;
			set => ApplyPolarity(value);
		}

		public ICommand UnLoadedCommand { get; }

		/// <summary>
		/// Only the delay units and ambient temperature change how the delay is displayed, so other
		/// session properties are ignored.
		/// </summary>
		private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(CurrentSessionConfiguration.DelayDisplayUnits)
				||
				e.PropertyName == nameof(CurrentSessionConfiguration.AmbientTemperature))
			{
				RefreshDisplayDelayTime();
			}
		}

		public string DeviceBrandId { get; }

		public IProtectionMeterObserver AmpProtectionGainReductionMeter { get; }

		public IProtectionMeterObserver DriverProtectMeter { get; }

		/// <summary>
		/// MuteState is derived from the mute-all value, so it is raised together with IsMuteAll;
		/// Mute_PropertyChanged does the same for IsMuted.
		/// </summary>
		private void MuteAll_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() =>
		{
			RaisePropertyChanged(nameof(IsMuteAll));
			RaisePropertyChanged(nameof(MuteState));
		});

		private void Mute_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() =>
		{
			RaisePropertyChanged(nameof(IsMuted));
			RaisePropertyChanged(nameof(MuteState));
		});
		private async Task AmpClipping_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// We dont want to run the UI updates in pararrel as it might cause the UI to flicker
			// so it need o run sequentially
			await SafeGuiOptimizedInvoker.InvokeAsync(() => { RaisePropertyChanged(nameof(IsClipping)); });
		}

		private void NameSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Name)));
		private void HideDelay_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsDelayHidden)));
		private void HideGain_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsGainHidden)));
		private void HidePolarity_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(IsPolarityHidden)));
		private void PolaritySubject_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Polarity)));
		/// <summary>
		/// The dial is repositioned before Gain is raised, so bindings read a cursor that already
		/// matches the new value.
		/// </summary>
		private void GainSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() =>
		{
			GainDialCursor.Situate();
			RaisePropertyChanged(nameof(Gain));
		});

		/// <summary>
		/// An external delay change refreshes both the dial position and the formatted text.
		/// </summary>
		private void DelayTimeSubject_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() =>
		{
			DelayTimeCursor.Situate();
			RefreshDisplayDelayTime();
		});

		/// <summary>
		/// The property name is passed explicitly because this runs outside the DisplayDelayTime
		/// setter, so there is no caller name to supply it.
		/// </summary>
		private void RefreshDisplayDelayTime() => SetProperty(
			ref _displayDelayTime,
			_displayDelayTimeConverter.ConvertToUserSpecifiedUnits(_delayTimeSubject.Value, CurrentSessionConfiguration.DelayDisplayUnits.ToString(), CurrentSessionConfiguration.AmbientTemperature),
			nameof(DisplayDelayTime)
		);

		private void CurrentDrawModel_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(CurrentDraw)));
		private void ImpedanceModel_PropertyChanged(object sender, PropertyChangedEventArgs e) => SafeGuiInvoker.TryInvoke(() => RaisePropertyChanged(nameof(Impedance)));

		/// <summary>
		/// Safe to call repeatedly, because the field is cleared after the handler is removed.
		/// </summary>
		private void UnsubscribeRelativeGainDeadbandObserver()
		{
			if (_relativeGainDeadbandObserver != null)
			{
				_relativeGainDeadbandObserver.RelativeDeadbandChanged -= RelativeGainLimitChanged;
				_relativeGainDeadbandObserver = null;
			}
		}

		private IRelativeDeadbandObserver<RelativeGainDeadband> _relativeGainDeadbandObserver;
		private readonly IEventAggregator _eventAggregator;
		private readonly ISmoothedMeterLevel _gainMeterSubject;


		/// <summary>
		/// The flag makes sure detaching happens once, although base.Dispose is still called on
		/// every call. Each handler is removed with the same delegate it was added with, including
		/// the stored clipping handler. The two injected protection meter observers are disposed
		/// here along with the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_ampClipping.PropertyChanged -= _ampClippingChangedHandler;
					_hidePolarity.PropertyChanged -= HidePolarity_PropertyChanged;
					_hideGain.PropertyChanged -= HideGain_PropertyChanged;
					_mute.PropertyChanged -= Mute_PropertyChanged;
					_hideDelay.PropertyChanged -= HideDelay_PropertyChanged;
					_nameSubject.PropertyChanged -= NameSubject_PropertyChanged;
					_muteAll.PropertyChanged -= MuteAll_PropertyChanged;
					_polaritySubject.PropertyChanged -= PolaritySubject_PropertyChanged;
					_gainSubject.PropertyChanged -= GainSubject_PropertyChanged;
					_delayTimeSubject.PropertyChanged -= DelayTimeSubject_PropertyChanged;
					_impedanceModel.PropertyChanged -= ImpedanceModel_PropertyChanged;
					_currentDrawModel.PropertyChanged -= CurrentDrawModel_PropertyChanged;
					CurrentSessionConfiguration.StaticPropertyChanged -= SessionPropertyChanged;
					_gainMeter.PropertyChanged -= GainMeter_PropertyChanged;
					UnsubscribeRelativeGainDeadbandObserver();
					AmpProtectionGainReductionMeter.DisposeOf();
					DriverProtectMeter.DisposeOf();
					_eventAggregator.GetEvent<MultiOutputChannelsSelectedEvent>().Unsubscribe(MultiOutputChannelsSelectedChanged);
					_eventAggregator.GetEvent<NoDriveModuleSelectionEvent>().Unsubscribe(NoOutputChannelSelected);
					_eventAggregator.GetEvent<OutputChannelSelectedEvent>().Unsubscribe(SingleOutputChannelSelected);
					_eventAggregator.GetEvent<RelativeModeEnabled>().Unsubscribe(RelativeModeChanged);
				}
				_isDisposed = true;
			}
			base.Dispose(disposing);
		}
	}
}
