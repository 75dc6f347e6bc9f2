/*
 * Models one numbered group of input channels spread across devices, holding master gain, delay,
 * mute and EQ curve values and tying them to each member channel's own parameters. Init must run
 * first: it builds the synchronisers, takes name, colour, position and mixer position from the
 * session, picks the master EQ curves and subscribes to device-supervisor and EQ-change events.
 * Add runs PrepareAdd, Synchronise, the ChannelAdded event and a busy countdown in that order;
 * Imobilize and Remove follow the same pattern. When the group is Unsynchronised, the first
 * member's device is read and its values seed the master through InitialiseMaster; once
 * Synchronised, later members receive the master values through PushTo. Ready and Busy events
 * report work in progress, and each busy spell ends after a timed delay. Master EQ changes are
 * written back to the session only after RefreshFromSession has run, and never while session EQ is
 * being applied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Daltetia.Configuration;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.IO;
using Daltetia.Session;
using Daltetia.Tune.Charting.Providers;


namespace Daltetia.Host.Infrastructure.Providers
{
	/// <summary>
	/// Exported to the composition container as NonShared, so each import receives its own group
	/// instance with its own provider exports.
	/// </summary>
	[Export(typeof(GroupModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[DebuggerDisplay("Group No: #{GroupNumber}, {Name, nq}  {Gain}dB {DelayTime}ms  [{ParticipationLevel,nq}]  Group Active:{IsActivated,nq} Ready:{IsReady,nq}")]
	public sealed class GroupModel : IDisposable, IGroupActivationState
	{
		/// <summary>
		/// Set only in Init and used in log text, synchroniser labels, the device EQ clear and the
		/// sync-info fetch.
		/// </summary>
		public int GroupNumber { get; private set; }
		/// <summary>
		/// Each synchroniser holds the matching parameter of every member channel; setting its
		/// Value writes to all of them through the setter lambda given in Init. All three stay null
		/// until Init runs.
		/// </summary>
		private ValueSynchroniser<InputGain, double> _gain;
		private ValueSynchroniser<InputDelayTime, double> _delayTime;
		private ValueSynchroniser<InputMute, bool> _mute;
		private GroupParticipationLevel _participationLevel;
		private string _name;
		private string _color;
		/// <summary>
		/// Every EQ model passed to Init; the master high shelf, bells and low shelves are filtered
		/// out of this collection.
		/// </summary>
		private IReadOnlyCollection<GroupCurveParamsBase> _curveParams;
		private Point _position;
		private int _mixerPosition;
		private IGroupSessionInfo _session;
		private bool _isActivated;
		private bool _disposed;
		private readonly List<IDisposable> _imports;
		/// <summary>
		/// Member channel to layer layout. A key here is what makes a channel count as a member in
		/// RemoveChannel and in the sync retry. A concurrent map is used because Add, Remove and
		/// Synchronise run on thread-pool tasks.
		/// </summary>
		private readonly ConcurrentDictionary<IInputChannel, ILayerModelLayout> _channelToLayerIndex = new ConcurrentDictionary<IInputChannel, ILayerModelLayout>();
		/// <summary>
		/// Holds each member's parameter partition (gain, delay, mute, shelves, bells); PushTo and
		/// InitialiseMaster fetch it again after PrepareAdd registers it.
		/// </summary>
		private readonly ChannelPartitionIndexProvider _channelToPartitionIndex;
		public SummedFrequencyResponseCollection SummedFrequencyResponse { get; private set; }
		private readonly IEventAggregator _eva;
		private readonly ParticipationLevelProvider _partipationLevelProvider;
		private readonly SafeInvokerProvider _safeInvokerProvider;
		public IEnumerable<GroupCurveParamsBase> CurveParams => _curveParams;
		/// <summary>
		/// Master curves. Bells and low shelves are sorted by Index in Init, and member curves are
		/// paired with them by Index through Join.
		/// </summary>
		private GroupHighShelfFirCurveParams _masterHighShelfCurveParams;
		private ReadOnlyCollection<GroupBellCurveParams> _masterBellsCurveParams;
		private ReadOnlyCollection<GroupLowShelfCurveParams> _masterLowShelfsCurveParams;
		/// <summary>
		/// True while ApplyEqStateFromSession runs, so the change events it causes do not write the
		/// same values back to the session.
		/// </summary>
		private bool _suppressEqPersistence;
		/// <summary>
		/// Stays false until RefreshFromSession has run, which keeps EQ changes made during setup
		/// out of the session.
		/// </summary>
		private bool _hasRefreshedFromSession;
		private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;
		private AttachedDeviceSupervisors _deviceSupervisors;
		/// <summary>
		/// Created in Init and cancelled in Dispose; the sync timeout callback checks it before
		/// retrying.
		/// </summary>
		private CancellationTokenSource _cancelTokenSource;
		
		/// <summary>
		/// Guarded by _stateLock. It moves from Unsynchronised to Synchronising when a device read
		/// starts and to Synchronised after the master is seeded. It returns to Unsynchronised when
		/// all members leave or the whole group becomes immobilised.
		/// </summary>
		[DefaultValue(GroupState.Unsynchronised)]
		private GroupState _currentState;
		private readonly object _stateLock = new object();
		/// <summary>
		/// Counts active members through the participation provider, not through
		/// _channelToLayerIndex.
		/// </summary>
		public int MemberCount => _partipationLevelProvider.ActiveMembersCount();
		public static int MaxNameLength => 25;

		/// <summary>
		/// Events
		/// </summary>
		public event EventHandler<GroupMuteChangedEventArgs> MuteChanged;
		/// <summary>
		/// The setter writes through the synchroniser to every member. It raises MuteChanged only
		/// when the value actually differs.
		/// </summary>
		public bool IsMuted {
			get => _mute.Value;
			set {
				if (_mute.Value != value) {
					_mute.Value = value;
					MuteChanged?.Invoke(this, new GroupMuteChangedEventArgs(value));
				}
			}
		}
		public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; private set; }

		public event EventHandler<GroupGainChangedEventArgs> GainChanged;

		public double Gain {
			// The getter rounds to one decimal, so a stored 3.14159 reads as 3.1. The setter
			// compares against the unrounded value, so setting 3.1 while 3.14 is stored still
			// counts as a change.
			get => Math.Round(_gain.Value, 1);
			set {
				if (_gain.Value != value) {
					_gain.Value = value;
					GainChanged?.Invoke(this, new GroupGainChangedEventArgs(value));
				}
			}
		}
		public IReadOnlyList<IQuantisedItem> DelayQuantisedValues { get; private set; }
		public event EventHandler<GroupDelayChangedEventArgs> DelayChanged;

		public double DelayTime {
			// The getter rounds to three decimals, so a stored 1.23456 reads as 1.235. The change
			// check uses the unrounded value.
			get => Math.Round(_delayTime.Value, 3);
			set {
				if (_delayTime.Value != value) {
					_delayTime.Value = value;
					DelayChanged?.Invoke(this, new GroupDelayChangedEventArgs(value));
				}
			}
		}

		public event EventHandler Activated;
		public event EventHandler Deactivated;
		/// <summary>
		/// A change is logged, stored, and mirrored to the session's visibility flag, and then
		/// Activated or Deactivated is raised through the safe invoker. Setting the current value
		/// does nothing.
		/// </summary>
		public bool IsActivated {
			get => _isActivated;
			set {
				if (_isActivated == value)
					return;

				var c = (value ? "Activated" : "Deactivated");
				_eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation() {Title = $"Group [{GroupNumber}] {c}"});

				_isActivated = value;
				_session.IsVisible = value;
				_safeInvokerProvider.TryInvoke(() => {
					if (value) {
						Console.WriteLine($"Activating {GroupNumber}");
						Activated?.Invoke(this, EventArgs.Empty);
					} else {
						Deactivated?.Invoke(this, EventArgs.Empty);
					}
				}, true);
			}
		}

		public event EventHandler<GroupNameChangedEventArgs> NameChanged;
		/// <summary>
		/// The event args capture the old name before the field is overwritten. The session is
		/// updated before NameChanged fires, so handlers already see the persisted value.
		/// </summary>
		public string Name {
			get => _name;
			set {
				if (_name != value) {
					var e = new GroupNameChangedEventArgs {
						GroupNumber = GroupNumber,
						OldName = _name,
						NewName = value
					};
					_name = value;
					_session.Name = value;
					NameChanged?.Invoke(this, e);
				}
			}
		}

		public event EventHandler<GroupColorChangedEventArgs> ColorChanged;
		public string Color {
			get => _color;
			set {
				if (_color != value) {
					var e = new GroupColorChangedEventArgs {
						GroupNumber = GroupNumber,
						OldColor = _color,
						NewColor = value
					};
					_session.Color = value;
					_color = value;
					ColorChanged?.Invoke(this, e);
				}
			}
		}

		public event EventHandler<GroupPositionChangedEventArgs> PositionChanged;
		/// <summary>
		/// Point equality compares both coordinates, so a move along one axis still writes both X
		/// and Y to the session.
		/// </summary>
		public Point Position {
			get => _position;
			set {
				if (_position != value) {
					var e = new GroupPositionChangedEventArgs {
						GroupNumber = GroupNumber,
						OldPosition = _position,
						NewPosition = value
					};

					_position = value;
					_session.X = value.X;
					_session.Y = value.Y;
					PositionChanged?.Invoke(this, e);
				}
			}
		}

		/// <summary>
		/// Unlike the other session-backed properties, this one raises no event.
		/// </summary>
		public int MixerPosition {
			get => _mixerPosition;
			set {
				if (_mixerPosition != value) {
					_mixerPosition = value;
					_session.MixerPosition = value;
				}
			}
		}

		public IEnumerable<Graphing.Services.FrequencyResponseCollection> FrequencyResponses { get; internal set; }

		public event EventHandler<GroupParticipationLevelChangedEventArgs> ParticipationLevelChanged;
		/// <summary>
		/// Private setter. Only a real change raises ParticipationLevelChanged, and it is raised
		/// through the safe invoker.
		/// </summary>
		public GroupParticipationLevel ParticipationLevel {
			get => _participationLevel;
			private set {
				if (_participationLevel != value) {
					var e = new GroupParticipationLevelChangedEventArgs {
						GroupNumber = GroupNumber,
						NewLevel = value,
						OldLevel = _participationLevel
					};
					_participationLevel = value;


					_safeInvokerProvider.TryInvoke(() => { ParticipationLevelChanged?.Invoke(this, e); }, true);
				}
			}
		}

		public event EventHandler<ChannelAddedEventArgs> ChannelAdded;
		public event EventHandler<ChannelRemovedEventArgs> ChannelRemoved;
		public event EventHandler<ChannelRestoredEventArgs> ChannelRestored;

		public event EventHandler Busy;
		public event EventHandler Ready;

		private bool _isReady;
		/// <summary>
		/// There is no equality check, so every assignment raises Ready or Busy again, even when
		/// the value is unchanged.
		/// </summary>
		public bool IsReady {
			get => _isReady;
			private set {
				_isReady = value;
				_safeInvokerProvider.TryInvoke(() => {
					if (_isReady) {
						Ready?.Invoke(this, EventArgs.Empty);
					} else {
						Busy?.Invoke(this, EventArgs.Empty);
					}
				}, true);
			}
		}
		/// <summary>
		/// Delay in milliseconds passed to StartCountDown after each add, immobilise or remove.
		/// </summary>
		private const int IsBusyExpirationTime = 1700;

		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="channelToPartitionIndexFactory"></param>
		/// <param name="eva"></param>
		/// <param name="partipationLevelProviderFactory"></param>
		/// <param name="safeInvokerProviderFactory"></param>
		/// <param name="defaultDeviceValues"></param>
		[ImportingConstructor]
		internal GroupModel(
			ExportLifetimeContextInactivityObserver<ILayerSyncInfoFactory> syncFactory,
			ExportFactory<ChannelPartitionIndexProvider> channelToPartitionIndexFactory,
			IEventAggregator eva,
			ExportFactory<ParticipationLevelProvider> partipationLevelProviderFactory,
			ExportFactory<SafeInvokerProvider> safeInvokerProviderFactory,
			IDefaultDeviceValuesProvider defaultDeviceValues) {

			// Each export lifetime context is kept so Dispose can release the provider instances
			// created here.
			_imports = new List<IDisposable>();
			var l = channelToPartitionIndexFactory.CreateExport();
			_channelToPartitionIndex = l.Value;
			_imports.Add(l);

			_eva = eva;
			var p = partipationLevelProviderFactory.CreateExport();
			_partipationLevelProvider = p.Value;
			_imports.Add(p);

			var s = safeInvokerProviderFactory.CreateExport();
			_safeInvokerProvider = s.Value;
			_imports.Add(s);

			_defaultDeviceValues = defaultDeviceValues;
			_syncFactory = syncFactory;
			// The sync-info factory lifetime observer takes its disposal delay from configuration.
			_syncFactory.DisposalDelay = GroupDiscoverySection.Default.LayerSyncProviderLifeTime;
			_participationLevel = GroupParticipationLevel.None;

			//It is set to a busy state in Init
			_isReady = true;
		}

		/// <summary>
		/// The steps are awaited one after another on the thread pool. PrepareAdd must finish first
		/// because Synchronise, PushTo and InitialiseMaster fetch the partition it registers. Any
		/// failure is logged and then rethrown to the caller.
		/// </summary>
		internal async Task Add(IInputChannel channel, ILayerModelLayout layerModel) {
			var l = _eva.GetEvent<InsertInfoEvent>();
			var e = new LogInformation {
				Title = $"Adding [{((IDevice)channel.Device).DeviceInfo.DeviceName}].[{channel.ChannelNo}] to {Name} Layer: {layerModel.LayerNumber}"
			};
			l.Publish(e);

			try {
				await Task.Run(() => PrepareAdd(channel, layerModel));
				// Task.Run unwraps the async Synchronise, so this await lasts until the device
				// read's Start completes. It does not wait for the fire-and-forget master seeding
				// inside the synced callback.
				await Task.Run(() => Synchronise(channel));
				await Task.Run(() => ChannelAdded?.Invoke(this, new ChannelAddedEventArgs { Channel = channel }));
				// The task returned by Add completes only after the busy delay, when IsReady has
				// been set back to true.
				await Task.Run(() => StartCountDown(IsBusyExpirationTime)).ConfigureAwait(false);
			} catch (Exception) {
				_eva.GetEvent<InsertErrorEvent>().Publish(new LogInformation {
					Title = "Exception in Grouping",
					Details = $"Exception thrown while trying to add a channel to the group. [Channel: {channel.ChannelNo}, Device: {channel.DeviceChannelNo}, Group: {GroupNumber}]"
				});
				throw;
			}
		}
		/// <summary>
		/// Runs MakeImobilzed and then the same busy countdown, logging and rethrowing any failure.
		/// </summary>
		internal async Task Imobilize(IInputChannel channel) {
			try {
				await Task.Run(() => MakeImobilzed(channel));
				await Task.Run(() => StartCountDown(IsBusyExpirationTime)).ConfigureAwait(false);
			} catch (Exception) {
				_eva.GetEvent<InsertErrorEvent>().Publish(new LogInformation {
					Title = "Exception in Grouping",
					Details = $"Exception thrown while trying to imobilize a channel to the group. [Channel: {channel.ChannelNo}, Device: {channel.DeviceChannelNo}, Group: {GroupNumber}]"
				});
				throw;
			}
		}

		/// <summary>
		/// preserveGroupState is passed through to RemoveChannel, where it decides whether device
		/// EQ is cleared and whether the master resets to defaults.
		/// </summary>
		internal async Task Remove(IInputChannel channel, bool preserveGroupState) {
			try {
				await Task.Run(() => RemoveChannel(channel, preserveGroupState));
				await Task.Run(() => StartCountDown(IsBusyExpirationTime)).ConfigureAwait(false);
			} catch (Exception) {
				_eva.GetEvent<InsertErrorEvent>().Publish(new LogInformation {
					Title = "Exception in Grouping",
					Details = $"Exception thrown while trying to restore a channel to the group. [Channel: {channel.ChannelNo}, Device: {channel.DeviceChannelNo}, Group: {GroupNumber}]"
				});
				throw;
			}
		}

		/// <summary>
		/// The delay cannot be cancelled, so IsReady becomes true when it ends even if other work
		/// started in the meantime.
		/// </summary>
		private async Task StartCountDown(int milliSeconds) {
			await Task.Delay(milliSeconds).ConfigureAwait(false);
			IsBusyExpired(this);
		}

		// For CPU than memory usage, it is expected that the client application : GroupParticipationProvider inform the group to remove the device channel by means of event sub
		//However, it is also assumed that probably the removal can be due to grouping the same channel on a non removal of old group, that is chOld on GroupOld but not chOld on GroupNew.
		// Therefore, finding the match shall be required if mix occurs
		internal void RemoveDeviceChannels(IDevice device) {
			// The matching keys are copied with ToList first because RemoveChannel removes entries
			// from the dictionary during the loop.
			var channels = _channelToLayerIndex.Keys.Where(ch => ch.Device == device).ToList();
			foreach (var channel in channels) {
				RemoveChannel(channel, true);
			}
		}

		/// <summary>
		/// Returns without any effect when the device is not overlayable or the channel is not a
		/// member.
		/// </summary>
		internal void RemoveChannel(IInputChannel channel, bool preserveGroupState) {
			try {
				if (!(channel.Device is IDeviceOverlayable devOverlayable) || !_channelToLayerIndex.TryGetValue(channel, out var layout))
					return;

				// The group is marked busy. It becomes ready again right away only if the level
				// drops to None; otherwise it stays busy until a caller's countdown ends.
				IsReady = false;
				var partition = _channelToPartitionIndex.Remove(channel);
				devOverlayable.Remove(layout);
				//If the device is removed now, there is no point of clearing its eq, because there wont be any effect
				if (!preserveGroupState && channel.Device is IDevice dev && dev.Layout.InputChannels.Contains(channel)) {
					devOverlayable.Clear(channel, GroupNumber);
				}

				var level = _partipationLevelProvider.Remove(channel);
				if (level == GroupParticipationLevel.None)
					IsReady = true;
				ParticipationLevel = level;

				//No need of prevserving the missing channel details, because it can also be grouped later on, so that params should sync when grouped again
				_channelToLayerIndex.TryRemove(channel, out _);

				//Clean up: when all the channels are removed
				if (_partipationLevelProvider.Level == GroupParticipationLevel.None) {
					// Resetting the state means the next channel added triggers a fresh device
					// read instead of a push of stale master values.
					lock (_stateLock) {
						_currentState = GroupState.Unsynchronised;
					}
				}

				//Detach channel params from group params, but preserve group's last state
				_gain.Remove(partition.Gain);
				_delayTime.Remove(partition.DelayTime);
				_mute.Remove(partition.Mute);
				_masterHighShelfCurveParams.Remove(partition.HighShelf);

				// Join pairs each of the partition's low shelves with the master of the same
				// Index; shelves with no matching master are skipped. ToList builds every action
				// before any of them runs.
				partition.LowShelfs.Join(_masterLowShelfsCurveParams,
					itemToRemove => itemToRemove.Index,
					master => master.Index,
					(itemToRemove, master) => new Action(() => {
						master.Remove(itemToRemove);
					})
				)
				.ToList()
				.ForEach(action => action());

				partition.Bells.Join(_masterBellsCurveParams,
					itemToRemove => itemToRemove.Index,
					master => master.Index,
					(itemToRemove, master) => new Action(() => {
						master.Remove(itemToRemove);
					})
				)
				.ToList()
				.ForEach(action => action());

				//Publish to the interested subscribers
				ChannelRemoved?.Invoke(this, new ChannelRemovedEventArgs { Channel = channel });

				//Clean the models, if the group dies
				if (MemberCount == 0 && !preserveGroupState) {
					SetValuesToDefault();
				}
			} catch (Exception ) {
				throw;
			}
		}
		/// <summary>
		/// The defaults go through the public setters, so GainChanged, DelayChanged and MuteChanged
		/// fire when a value differs. Bell and low-shelf defaults are looked up by loop position i,
		/// which equals the master's Index only when indexes run 0 to Count-1 without gaps.
		/// </summary>
		private void SetValuesToDefault() {
			var defaultValues = _defaultDeviceValues.FetchDefault();
			Gain = defaultValues.GetFirst<InputGain>().Value;
			DelayTime = defaultValues.GetFirst<InputDelayTime>().Value;
			IsMuted = defaultValues.GetFirst<InputMute>().Value;
			_masterHighShelfCurveParams.Gain = defaultValues.GetFirst<EqHighShelfFirGainInput>().Value;
			_masterHighShelfCurveParams.Frequency = defaultValues.GetFirst<EqHighShelfFirFrequencyInput>().Value;
			_masterHighShelfCurveParams.FrequencyResponse.Flatten();

			var bellFreqs = defaultValues.GetGarsanixTypeCollection<BellFrequencyInput>();
			var bellGains = defaultValues.GetGarsanixTypeCollection<BellGainInput>();
			var bellWidths = defaultValues.GetGarsanixTypeCollection<BellWidthInput>();
			for (var i = 0; i < _masterBellsCurveParams.Count; i++) {
				var index = i;
				_masterBellsCurveParams[index].Gain = bellGains.FirstOrDefault(b => b.Index == index).Value;
				_masterBellsCurveParams[index].Frequency = bellFreqs.FirstOrDefault(b => b.Index == index).Value;
				_masterBellsCurveParams[index].Width = bellWidths.FirstOrDefault(b => b.Index == index).Value;
			}

			var lowshelfFreqs = defaultValues.GetGarsanixTypeCollection<EqLowShelfFrequencyInput>();
			var lowshelfGains = defaultValues.GetGarsanixTypeCollection<EqLowShelfGainInput>();
			var lowshelfSlopes = defaultValues.GetGarsanixTypeCollection<EqLowShelfSlopeInput>();
			for (var i = 0; i < _masterLowShelfsCurveParams.Count; i++) {
				var index = i;
				_masterLowShelfsCurveParams[index].Gain = lowshelfGains.FirstOrDefault(b => b.Index == index).Value;
				_masterLowShelfsCurveParams[index].Frequency = lowshelfFreqs.FirstOrDefault(b => b.Index == index).Value;
				_masterLowShelfsCurveParams[index].Slope = lowshelfSlopes.FirstOrDefault(b => b.Index == index).Value;
			}
		}
		/// <summary>
		/// Marks the group busy and active. A channel that is already a member, for example one
		/// moving to another layer, is first removed with preserveGroupState true, so its device EQ
		/// is not cleared.
		/// </summary>
		private void PrepareAdd(IInputChannel channel, ILayerModelLayout layerModel) {
			try {
				IsReady = false;
				IsActivated = true;
				var layerModelPresent = _channelToLayerIndex.TryGetValue(channel, out var oldLayer);
				if (layerModelPresent) {
					RemoveChannel(channel, true);
				}

				// This is a direct cast, so a device that is not overlayable throws here, whereas
				// RemoveChannel simply returns in that case.
				var devOverlayable = (IDeviceOverlayable)channel.Device;
				devOverlayable.Add(layerModel);
				_channelToLayerIndex.TryAdd(channel, layerModel);

				// The partition is registered before its parameters are joined to the
				// synchronisers and to the master curves, which are again matched by Index.
				var partition = _channelToPartitionIndex.Add(channel, layerModel);
				_gain.Add(partition.Gain);
				_delayTime.Add(partition.DelayTime);
				_mute.Add(partition.Mute);

				_masterHighShelfCurveParams.Add(partition.HighShelf);

				partition.LowShelfs.Join(_masterLowShelfsCurveParams,
					source => source.Index,
					destination => destination.Index,
					(source, destination) => new Action(() => {
						destination.Add(source);
					})
				)
				.ToList()
				.ForEach(action => action());

				partition.Bells.Join(_masterBellsCurveParams,
					source => source.Index,
					destination => destination.Index,
					(source, destination) => new Action(() => {
						destination.Add(source);
					})
				)
				.ToList()
				.ForEach(action => action());

				var level = _partipationLevelProvider.Add(channel);
				ParticipationLevel = level;
			} catch (Exception) {
				throw;
			}
		}

		/// <summary>
		/// Group level is Immobilized means that all members of the group are in suspended state.
		/// However, from time to time, some members of group will become restored for some instances
		/// But the major state of the group is what matters for various parts of the application that care the Immobilize state of the group
		/// </summary>
		/// <param name="channel"></param>

		internal void MakeImobilzed(IInputChannel channel) {
			// The provider gives back the new group level. Only when every member is immobilised
			// does the state return to Unsynchronised, which forces a new device read on the next
			// add.
			ParticipationLevel = _partipationLevelProvider.Immobilize(channel);
			IsReady = false;
			if (_partipationLevelProvider.Level == GroupParticipationLevel.Imobilized) {
				lock (_stateLock) {
					_currentState = GroupState.Unsynchronised;
				}
			}
		}

		/// <summary>
		/// Must run before any other member is used. The session values are copied straight into
		/// the fields, not through the setters, so no events fire and nothing is written back to
		/// the session.
		/// </summary>
		internal void Init(int groupNo, IReadOnlyList<IQuantisedItem> gainQuantizedValues, IReadOnlyList<IQuantisedItem> delayQuantizedValues, IReadOnlyList<GroupCurveParamsBase> eqModels, IGroupSessionInfo session, AttachedDeviceSupervisors supervisors) {
			_partipationLevelProvider.Name = $"Level provider for Group {groupNo}";
			_cancelTokenSource = new CancellationTokenSource();

			_gain = new ValueSynchroniser<InputGain, double>((o, v) => o.Value = v) { Label = $"Strip - gain - Group {groupNo}" };
			_delayTime = new ValueSynchroniser<InputDelayTime, double>((o, v) => o.Value = v) { Label = $"Strip - delay - Group {groupNo}" };
			// Each synchroniser's lambda writes a value into one member parameter, and the
			// synchroniser applies it to all members.
			_mute = new ValueSynchroniser<InputMute, bool>((o, v) => o.Value = v) { Label = $"Strip - Mite - Group {groupNo}" };

			SummedFrequencyResponse = new SummedFrequencyResponseCollection($"Group {groupNo} summed response", _eva);
			GroupNumber = groupNo;

			_session = session;
			_name = _session.Name;
			_position = new Point(session.X, session.Y);
			_color = _session.Color;
			_mixerPosition = _session.MixerPosition;

			_curveParams = eqModels;
			_deviceSupervisors = supervisors;

			_deviceSupervisors.Physical.NewDeviceFound += NewDeviceFound;
			_deviceSupervisors.Physical.NewFallbackDeviceFound += NewFallbackDeviceFound;
			_deviceSupervisors.Physical.TerminateDevice += TerminateDevice;
			_deviceSupervisors.Virtual.TerminateDevice += TerminateDevice;

			// Single throws unless the EQ models contain exactly one high shelf.
			_masterHighShelfCurveParams = eqModels.OfType<GroupHighShelfFirCurveParams>().Single();
			_masterBellsCurveParams = eqModels.OfType<GroupBellCurveParams>().OrderBy(i => i.Index).ToList().AsReadOnly();
			_masterLowShelfsCurveParams = eqModels.OfType<GroupLowShelfCurveParams>().OrderBy(i => i.Index).ToList().AsReadOnly();

			_masterHighShelfCurveParams.FrequencyChanged += OnMasterEqChanged;
			_masterHighShelfCurveParams.GainChanged += OnMasterEqChanged;

			foreach (var bell in _masterBellsCurveParams) {
				bell.FrequencyChanged += OnMasterEqChanged;
				bell.GainChanged += OnMasterEqChanged;
				bell.WidthChanged += OnMasterEqChanged;
			}

			foreach (var lowShelf in _masterLowShelfsCurveParams) {
				lowShelf.FrequencyChanged += OnMasterEqChanged;
				lowShelf.GainChanged += OnMasterEqChanged;
				lowShelf.SlopeChanged += OnMasterEqChanged;
			}

			GainQuantisedValues = gainQuantizedValues;
			DelayQuantisedValues = delayQuantizedValues;
		}
		/// <summary>
		/// Values pass through the setters, which fire events only where the session now differs
		/// from what Init copied. The flag is set last, so the EQ applied just before it is not
		/// persisted again.
		/// </summary>
		internal void RefreshFromSession() {
			Name = _session.Name;
			Color = _session.Color;
			Position = new Point(_session.X, _session.Y);
			MixerPosition = _session.MixerPosition;
			IsActivated = _session.IsVisible;
			ApplyEqStateFromSession();
			_hasRefreshedFromSession = true;
		}

		/// <summary>
		/// Snapshots every master curve into state objects and hands all of them to the session in
		/// a single SetCurves call.
		/// </summary>
		private void PersistEqStateToSession() {
			if (_session == null) return;

			var bells = _masterBellsCurveParams
				.Select(b => new GroupBellCurveParamsState {
					Index = b.Index,
					Frequency = b.Frequency,
					Gain = b.Gain,
					Width = b.Width
				})
				.ToList();

			var highShelf = new GroupHighShelfFirCurveParamsState {
				Index = _masterHighShelfCurveParams.Index,
				Frequency = _masterHighShelfCurveParams.Frequency,
				Gain = _masterHighShelfCurveParams.Gain
			};

			var lowShelves = _masterLowShelfsCurveParams
				.Select(l => new GroupLowShelfCurveParamsState {
					Index = l.Index,
					Frequency = l.Frequency,
					Gain = l.Gain,
					Slope = l.Slope
				})
				.ToList();

			_session.SetCurves(bells, highShelf, lowShelves);
		}

		/// <summary>
		/// The finally block clears the suppression flag even if applying fails. A curve with no
		/// saved state keeps its frequency but has its gain set to 0.
		/// </summary>
		private void ApplyEqStateFromSession() {
			_suppressEqPersistence = true;
			try {
				var hs = _session.HighShelfCurve;
				if (hs != null) {
					_masterHighShelfCurveParams.Frequency = hs.Frequency;
					_masterHighShelfCurveParams.Gain = hs.Gain;
				} else {
					_masterHighShelfCurveParams.Gain = 0d;
				}

				var bells = _session.BellCurves;
				foreach (var master in _masterBellsCurveParams) {
					var state = bells?.FirstOrDefault(b => b.Index == master.Index);
					if (state != null) {
						master.Frequency = state.Frequency;
						master.Gain = state.Gain;
						master.Width = state.Width;
					} else {
						master.Gain = 0d;
					}
				}

				var lowShelves = _session.LowShelfCurves;
				foreach (var master in _masterLowShelfsCurveParams) {
					var state = lowShelves?.FirstOrDefault(l => l.Index == master.Index);
					if (state != null) {
						master.Frequency = state.Frequency;
						master.Gain = state.Gain;
						master.Slope = state.Slope;
					} else {
						master.Gain = 0d;
					}
				}
			} finally {
				_suppressEqPersistence = false;
			}
		}

		/// <summary>
		/// Runs for every master frequency, gain, width or slope change, and rewrites the whole EQ
		/// state each time.
		/// </summary>
		private void OnMasterEqChanged(object sender, EventArgs e) {
			if (_suppressEqPersistence)
				return;
			if (!_hasRefreshedFromSession)
				return;
			PersistEqStateToSession();
		}
		private void IsBusyExpired(object state) => IsReady = true;

		// Treat the recently added channel as it were the source, because its layer model will complete overlay in channel creation
		private void PushTo(IInputChannel channel) {
			var partition = _channelToPartitionIndex.Fetch(channel);
			partition.Gain.Value = _gain.Value;
			partition.DelayTime.Value = _delayTime.Value;
			partition.Mute.Value = _mute.Value;

			var hs = partition.HighShelf;
			hs.Frequency.Value = _masterHighShelfCurveParams.Frequency;
			hs.Gain.Value = _masterHighShelfCurveParams.Gain;

			partition.LowShelfs.Join(_masterLowShelfsCurveParams,
				newMember => newMember.Index,
				master => master.Index,
				(newMember, master) => new Action(() => {
					newMember.Frequency.Value = master.Frequency;
					newMember.Slope.Value = master.Slope;
					newMember.Gain.Value = master.Gain;
				})
			)
			.ToList()
			.ForEach(action => action());

			partition.Bells.Join(_masterBellsCurveParams,
				newMember => newMember.Index,
				master => master.Index,
				(newMember, master) => new Action(() => {
					newMember.Frequency.Value = master.Frequency;
					newMember.Width.Value = master.Width;
					newMember.Gain.Value = master.Gain;
				})
			)
			.ToList()
			.ForEach(action => action());
		}

		/// <summary>
		/// Works in the opposite direction to PushTo: the member's values seed the master. Writing
		/// each synchroniser Value also pushes that value to every other member. Gain, delay and
		/// mute events are raised even when nothing changed.
		/// </summary>
		private void InitialiseMaster(IInputChannel channel) {
			var device = (IDevice)channel.Device;
			Console.WriteLine($"Synchronized group {GroupNumber} using channel's {channel.LogicalName} layer of device: {device.DeviceInfo.OemModelName} / {device.DeviceInfo.ModelNo}.{device.DeviceInfo.InterfaceNo}");
			var gp = _channelToPartitionIndex.Fetch(channel);

			_gain.Value = gp.Gain.Value;
			GainChanged?.Invoke(this, new GroupGainChangedEventArgs(_gain.Value));

			_delayTime.Value = gp.DelayTime.Value;
			DelayChanged?.Invoke(this, new GroupDelayChangedEventArgs(_delayTime.Value));

			_mute.Value = gp.Mute.Value;
			MuteChanged?.Invoke(this, new GroupMuteChangedEventArgs(_mute.Value));

			_masterHighShelfCurveParams.Frequency = gp.HighShelf.Frequency.Value;
			_masterHighShelfCurveParams.Gain= gp.HighShelf.Gain.Value;

			gp.LowShelfs.Join(_masterLowShelfsCurveParams,
				source => source.Index,
				destination => destination.Index,
				(source, destination) => new Action(() => {
					destination.Gain = source.Gain.Value;
					destination.Slope = source.Slope.Value;
					destination.Frequency = source.Frequency.Value;
				})
			)
			.ToList()
			.ForEach(action => action());

			gp.Bells.Join(_masterBellsCurveParams,
				source => source.Index,
				destination => destination.Index,
				(source, destination) => new Action(() => {
					destination.Gain = source.Gain.Value;
					destination.Width = source.Width.Value;
					destination.Frequency = source.Frequency.Value;
				})
			)
			.ToList()
			.ForEach(action => action());

			// Restoring the channel in the participation provider after seeding sets the group
			// level from that member.
			ParticipationLevel = _partipationLevelProvider.Restore(channel);
		}

		private enum GroupState {
			Synchronising,
			Synchronised,
			Unsynchronised
		}

		/// <summary>
		/// The existing info is read from the device used to add to the group, because it has to exist.
		/// All other channels should have the same info from another device when it is added to a group
		/// </summary>
		internal ExportLifetimeContextInactivityObserver<ILayerSyncInfoFactory> _syncFactory;
		/// <summary>
		/// The lock covers only the state check and transition; the slow device read happens
		/// outside it. A call arriving while a read is already running also sees Synchronising and
		/// starts its own read for its channel.
		/// </summary>
		private async Task Synchronise(IInputChannel channel) {
			GroupState stateSnapshot;
			lock (_stateLock) {
				if (_currentState == GroupState.Unsynchronised) {
					// The Unsynchronised log entry is published for group 1 only.
					if (GroupNumber == 1) {
						_eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation {
							Title = "Group Log",
							Details = $"GroupState.Unsynchronised. [Channel No: {channel.ChannelNo}, Device: {channel.LogicalName}, GroupNumber: {GroupNumber}]",
						});
					}

					//Group will not be ready until it complete gathering data from the device
					IsReady = false;

					//Process can take considerable time to complete, so make the group busy to avoid automation misfunction
					//Added channel has no eq, so wait until existing device replace it with its eq
					_currentState = GroupState.Synchronising;
				}
				stateSnapshot = _currentState;
			}

			var device = (IDevice)channel.Device;
			if (stateSnapshot == GroupState.Synchronising) {
				var devInfo = device.DeviceInfo;
				var syncItems = _syncFactory.Value.Fetch(devInfo.ModelNo, devInfo.InterfaceNo, channel.DeviceChannelNo, GroupNumber);
				var overlayableDevice = (IDeviceOverlayable)device;

				// The device read times out after 20 seconds under a debugger or in debug mode,
				// and after 25 seconds otherwise.
				var tout = TimeSpan.FromSeconds(Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode ? 20 : 25);

				// The layer synchroniser is disposed once Start completes; the synced and timedout
				// callbacks are expected to run before that.
				using (var layerSynchroniser = overlayableDevice.Create(syncItems)) {
					await layerSynchroniser.Start(tout,
						synced: () => {
							// Fire-and-forget: InitialiseMaster runs through the GUI invoker, and
							// only afterwards does the state become Synchronised, so a channel
							// added in the meantime still sees Synchronising.
							Task.Run(async () => {
								await SafeGuiInvoker.InvokeAsyncUnsafe(() => InitialiseMaster(channel))
								.ConfigureAwait(false);

								lock (_stateLock) {
									_currentState = GroupState.Synchronised;
								}
							});
						},
						timedout: () => {
							// On timeout the same channel is synchronised again. The state is
							// still Synchronising, so the device read is retried, and this repeats
							// until it succeeds, the channel leaves the group or the group is disposed.
							if (_cancelTokenSource.IsCancellationRequested || !_channelToLayerIndex.ContainsKey(channel))
								return;
							Task.Run (()=> Synchronise(channel));
						}
					).ConfigureAwait(false);
				}
			} else if (stateSnapshot == GroupState.Synchronised) {
				Console.WriteLine($"Group {GroupNumber} is synchronized");
				PushTo(channel);
			}
		}

		/// <summary>
		/// The copy comes from the participation provider, so it reflects that provider's members
		/// rather than the layer map.
		/// </summary>
		public List<IInputChannel> CopyAllMembers() {
			return _partipationLevelProvider.CopyAllMembers();
		}

		/// <summary>
		/// Device termination, fallback discovery and new-device discovery all mark the group busy
		/// for a while.
		/// </summary>
		private void TerminateDevice(object sender, TerminateDeviceEventArgs e) {
			MakeBusy();
		}

		private void NewFallbackDeviceFound(object sender, NewFallbackDeviceFoundEventArgs e) {
			MakeBusy();
		}

		private void NewDeviceFound(object sender, NewDeviceFoundEventArgs e) {
			MakeBusy();
		}

		/// <summary>
		/// The countdown task is not awaited, so this returns at once and IsReady becomes true
		/// after 3000 ms.
		/// </summary>
		private void MakeBusy() {
			IsReady = false;
			StartCountDown(3000);
		}

		/// <summary>
		/// Cancelling the token stops further timeout retries of Synchronise. Each master curve
		/// collection is null-checked before its EQ handlers are unsubscribed.
		/// </summary>
		private void Dispose(bool disposing) {
			if (!_disposed) {
				if (disposing) {
					_cancelTokenSource.Cancel();
					_deviceSupervisors.Physical.NewDeviceFound -= NewDeviceFound;
					_deviceSupervisors.Physical.NewFallbackDeviceFound -= NewFallbackDeviceFound;
					_deviceSupervisors.Physical.TerminateDevice -= TerminateDevice;
					_deviceSupervisors.Virtual.TerminateDevice -= TerminateDevice;

					if (_masterHighShelfCurveParams is not null) {
						_masterHighShelfCurveParams.FrequencyChanged -= OnMasterEqChanged;
						_masterHighShelfCurveParams.GainChanged -= OnMasterEqChanged;
					}
					if (_masterBellsCurveParams is not null) {
						foreach (var bell in _masterBellsCurveParams) {
							bell.FrequencyChanged -= OnMasterEqChanged;
							bell.GainChanged -= OnMasterEqChanged;
							bell.WidthChanged -= OnMasterEqChanged;
						}
					}
					if (_masterLowShelfsCurveParams is not null) {
						foreach (var lowShelf in _masterLowShelfsCurveParams) {
							lowShelf.FrequencyChanged -= OnMasterEqChanged;
							lowShelf.GainChanged -= OnMasterEqChanged;
							lowShelf.SlopeChanged -= OnMasterEqChanged;
						}
					}

					_cancelTokenSource.Dispose();
					// Releases the provider exports created in the constructor, then the sync-info
					// factory observer.
					_imports.ForEach(i => i.DisposeOf());
					_syncFactory.Dispose();
				}

				// Setting the flag makes any later call do nothing.
				_disposed = true;
			}
		}
		/// <summary>
		/// Disposes managed resources, then tells the runtime not to run a finalizer for this
		/// instance.
		/// </summary>
		public void Dispose() {
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
