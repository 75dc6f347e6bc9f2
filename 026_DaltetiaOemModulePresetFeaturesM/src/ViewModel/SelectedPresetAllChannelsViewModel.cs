/*
 * Shared MEF-exported view model that lists the selected preset's input channel followed by its
 * output channels. It offers commands that open an EQ or crossover view for a channel.
 * ShowAllChannelsEvent, carrying a PresetViewModel, shows it, and the other subscribed channel,
 * folder and library events hide it. Visibility needs the _show flag set by those events and also
 * needs no device or module selected and no device memory pinned. It is re-evaluated when either
 * shared state changes. Each command records the chart type in CurrentSessionConfiguration, then
 * publishes a show-channel event, which this view also handles as a hide, and then the specific EQ
 * or crossover event.
 */
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;

using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Providers;

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;

using ComponentModelICollectionView = System.ComponentModel.ICollectionView;

using Prism.Commands;

using Daltetia.Session;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
	[Export(typeof(SelectedPresetAllChannelsViewModel))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SelectedPresetAllChannelsViewModel : BindableBase, IDisposable
	{
		#region Member Fields

		private bool _isDisposed;

		private readonly ObservableCollection<DspViewModelBase> _channelsSource;

		private readonly IEventAggregator _eva;
		private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
		private readonly PinnedDeviceMemoryState _pinnedDeviceMemoryState;

		private bool _isVisible;
		private PresetViewModel _selectedPreset;
		
		/// <summary>
		/// Set by ShowAllChannelsEvent and cleared by every hide event. Selection changes read it
		/// but never set it, so IsVisible can become true only while it is set.
		/// </summary>
		private bool _show;

		#endregion

		#region Properties

		public ComponentModelICollectionView Channels { get; }

		public AttachmentsViewModel Attachments => _selectedPreset?.Attachments;

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}

			set
			{
				SetProperty(ref _isVisible, value);
			}
		}

		public DelegateCommand<InputDspViewModel> ShowInputEqCommand { get; private set; }
		public DelegateCommand<OutputDspViewModel> ShowOutputEqCommand { get; private set; }

		public DelegateCommand ShowAllXOverCommand { get; private set; }
		public DelegateCommand<OutputDspViewModel> ShowOutputXOverCommand { get; private set; }

		#endregion

		#region Ctors

		[ImportingConstructor]
		public SelectedPresetAllChannelsViewModel(IEventAggregator eventAggregator,
			IDeviceModuleSelectionState deviceModuleSelectionState,
			PinnedDeviceMemoryState pinnedDeviceMemoryState)
		{
			// The lambdas choose the ShowEq overload by the parameter type of each command.
			ShowInputEqCommand = new DelegateCommand<InputDspViewModel>((channel) => ShowEq(channel));
			ShowOutputEqCommand = new DelegateCommand<OutputDspViewModel>((channel) => ShowEq(channel));
			ShowAllXOverCommand = new DelegateCommand(ShowAllXover);
			ShowOutputXOverCommand = new DelegateCommand<OutputDspViewModel>((channel) => ShowChannelXover(channel));

			_channelsSource = new ObservableCollection<DspViewModelBase>();
			// The collection itself serves as the lock object, matching the lock(_channelsSource)
			// in Show, so WPF reads and the rebuild there do not overlap.
			BindingOperations.EnableCollectionSynchronization(_channelsSource, _channelsSource);
			Channels = CollectionViewSource.GetDefaultView(_channelsSource);

			_eva = eventAggregator;
			_eva.GetEvent<ShowInputChannelEvent>().Subscribe(Hide, ThreadOption.UIThread);
			_eva.GetEvent<ShowOutputChannelEvent>().Subscribe(Hide, ThreadOption.UIThread);
			_eva.GetEvent<ShowInputAllXOversEvent>().Subscribe(Hide, ThreadOption.UIThread);
			_eva.GetEvent<FolderSelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
			_eva.GetEvent<LibrarySelectedEvent>().Subscribe(Hide, ThreadOption.UIThread);
			_eva.GetEvent<ShowAllChannelsEvent>().Subscribe(Show, ThreadOption.UIThread);
			_eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(Hide, ThreadOption.UIThread);

			_deviceModuleSelectionState = deviceModuleSelectionState;
			_deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;

			_pinnedDeviceMemoryState = pinnedDeviceMemoryState;
			_pinnedDeviceMemoryState.SelectionChanged += PinnedDeviceMemory_SelectionChanged;

		}

		#endregion
		
		#region Private Members

		private void Hide()
		{
			Hide(true);
		}

		/// <summary>
		/// Generic so that one method can subscribe to events of any payload type. The payload is
		/// ignored.
		/// </summary>
		private void Hide<T>(T t)
		{
			this._show = false;

			IsVisible = false;
		}

		private void PinnedDeviceMemory_SelectionChanged(object sender, RepositoryDeviceMemoryViewModel e)
		{
			// A selection change can re-show the view only while _show is still set, so a view
			// hidden by an event stays hidden.
			IsVisible = this._show && GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
		}

		private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
		{
			IsVisible = this._show && GetVisibleState(e, _pinnedDeviceMemoryState);
		}

		/// <summary>
		/// Visible only in SelectionMode.None with no pinned device memory. For example, selecting
		/// a device hides the view, and deselecting it shows the view again if _show is still true.
		/// </summary>
		private static bool GetVisibleState(IDeviceModuleSelectionState deviceModuleSelectionState, PinnedDeviceMemoryState pinnedDeviceMemoryState)
		{
			return deviceModuleSelectionState.CurrentSelectionMode == SelectionMode.None && pinnedDeviceMemoryState.Model == null;
		}

		private void ShowChannelXover(OutputDspViewModel outChannel)
		{
			CurrentSessionConfiguration.LastSelectedPresetChannel.SetChartSelection(ChartTypes.XOver);

			// ShowOutputChannelEvent also reaches this view's Hide subscription, so choosing a
			// channel clears _show and leaves the all-channels view.
			_eva.GetEvent<ShowOutputChannelEvent>().Publish(outChannel);
			_eva.GetEvent<ShowOutputChannelXOverEvent>().Publish(outChannel);
		}

		private void ShowAllXover()
		{
			CurrentSessionConfiguration.LastSelectedPresetChannel.SetChartSelection(ChartTypes.XOver);

			// Needs a preset to have been shown first: Show adds exactly one input channel, and
			// First throws on a list with no input channel.
			var inputChannel = this.Channels.OfType<InputDspViewModel>().First();
			_eva.GetEvent<ShowInputChannelEvent>().Publish(inputChannel);
			_eva.GetEvent<ShowInputAllXOversEvent>().Publish(inputChannel);
		}

		private void ShowEq(OutputDspViewModel outputChannel)
		{
			CurrentSessionConfiguration.LastSelectedPresetChannel.SetChartSelection(ChartTypes.Eq);

			_eva.GetEvent<ShowOutputChannelEvent>().Publish(outputChannel);
			_eva.GetEvent<ShowOutputChannelEqEvent>().Publish(outputChannel);

		}

		private void ShowEq(InputDspViewModel inputChannel)
		{
			CurrentSessionConfiguration.LastSelectedPresetChannel.SetChartSelection(ChartTypes.Eq);

			_eva.GetEvent<ShowInputChannelEvent>().Publish(inputChannel);
			_eva.GetEvent<ShowInputChannelEqEvent>().Publish(inputChannel);

		}

		#endregion

		#region Public Members

		private void Show(PresetViewModel preset)
		{
			// The list is rebuilt only when a different preset arrives. Showing the same preset
			// again only resets _show and visibility. Outputs are sorted by ChannelNo, so channels
			// 3, 1, 2 appear as input, 1, 2, 3.
			if (_selectedPreset != preset)
			{
				lock (_channelsSource)
				{
					_channelsSource.Clear();
					_channelsSource.Add(preset.InputDspChannel);
					_channelsSource.AddRange(preset.OutputDspChannels.OrderBy(i => i.ChannelNo));

				}
					_selectedPreset = preset;
				
				// Attachments is read through _selectedPreset, so it is raised after the
				// assignment above.
				RaisePropertyChanged(nameof(Attachments));
			}

			this._show = true;

			IsVisible = GetVisibleState(_deviceModuleSelectionState, _pinnedDeviceMemoryState);
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Each Unsubscribe passes the same method group the constructor subscribed with, so every
		/// handler added there is removed, along with both SelectionChanged handlers.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					_eva.GetEvent<ShowInputChannelEvent>().Unsubscribe(Hide);
					_eva.GetEvent<ShowOutputChannelEvent>().Unsubscribe(Hide);
					_eva.GetEvent<ShowInputAllXOversEvent>().Unsubscribe(Hide);
					_eva.GetEvent<FolderSelectedEvent>().Unsubscribe(Hide);
					_eva.GetEvent<LibrarySelectedEvent>().Unsubscribe(Hide);
					_eva.GetEvent<ShowAllChannelsEvent>().Unsubscribe(Show);
					_eva.GetEvent<AllLibrariesRemovedEvent>().Unsubscribe(Hide);

					_deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
					_pinnedDeviceMemoryState.SelectionChanged -= PinnedDeviceMemory_SelectionChanged;
				}

				_isDisposed = true;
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
