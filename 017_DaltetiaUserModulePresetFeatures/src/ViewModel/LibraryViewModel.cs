/*
 * Wraps a preset library's root folder tree for the view, exposing its name and its selection,
 * busy and read-only state, and saves the tree whenever it changes. The constructor casts the
 * given provider to the amendable and provisional repository interfaces, so a provider lacking
 * either makes construction throw. Each Changed event from the tree restarts a 250 ms dispatcher
 * timer. When the timer fires and no batch is active, a clone of the tree is saved on a worker
 * thread through Update. Dispose stops the timer, unhooks the tree and writes one final clone
 * synchronously, publishing any failure through the event aggregator.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.ModuleConfig;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Selectors = GongSolutions.Wpf.DragDrop;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	[Serializable]
	[DebuggerDisplay("User Lib:  {Name,nq}")]
	internal sealed class LibraryViewModel : BindableBase, Selectors.IDropTarget, IDisposable
	{
		private readonly IEventAggregator _eventAggregator;

		public IUserDriveModulePresetLibraryProvider PresetProvider { get; }
		public IProvisionalPresetRepositoryProvider ProvisionalPresetProvider { get; }
		public RootFolder Subject { get; }

		public int MaxFolderLevel { get; }
		public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
		public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }
		public string BusyMessage { get => _busyMessage; set => SetProperty(ref _busyMessage, value); }
		private bool _isSelected;
		private bool _isBusy;
		private string _busyMessage;
		private string _name;
		private bool _isEditingName;

		public string Name
		{
			get => _name;
			set
			{
				if (SetProperty(ref _name, value))
				{
					Subject.Name = value;
				}
			}
		}

		public bool IsReadOnly
		{
			get
			{
				if (Subject.Root.Provider is IPresetLibraryReadOnly readOnly)
				{
					return readOnly.IsReadOnly;
				}
				return false;
			}
		}

		public bool IsEditingName { get => _isEditingName; set => SetProperty(ref _isEditingName, value); }

		public ICommand SelectCommand { get; internal set; }

		public ICommand EditNameCommand { get; }

		public LibraryViewModel(IUserDriveModulePresetLibraryProvider library,
			IEventAggregator eventAggregator)
        {
			_eventAggregator = eventAggregator;
			_amendPresetProvider = (IDriveModulePresetLibraryAmendable)library;
			ProvisionalPresetProvider = (IProvisionalPresetRepositoryProvider)library;
			MaxFolderLevel = _amendPresetProvider.Constraints.MaxFolderLevel;
			PresetProvider = library;
			// This is the tree that edits change; its Changed event drives the autosave below.
			Subject = library.FetchFolderTree();

			_name = Subject.Name;
			Subject.PropertyChanged += Folder_PropertyChanged;

			MaxFolderLevel = _amendPresetProvider.Constraints.MaxFolderLevel;

			EditNameCommand = new DelegateCommand(() =>
			{
				IsEditingName = true;
			});
			Subject.Changed += Subject_Changed;
		}

		/// <summary>
		/// Only Name is mirrored. The field is set directly so the value is not written back to the
		/// folder.
		/// </summary>
		private void Folder_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Subject.Name):
					_name = Subject.Name;
					RaisePropertyChanged(nameof(Name));
					break;

			}
		}

		// ---- Lazy autosave: Subject.Changed is debounced ---------------------------
		private static readonly TimeSpan _debounceInterval = TimeSpan.FromMilliseconds(250);
		private DispatcherTimer _changeDebounceTimer;
		private bool _pendingSave;

		private void Subject_Changed(object sender, EventArgs e)
		{
			// Root.Changed can fire on any thread (e.g. Folder.Remove called from a background
			// library op). SafeGuiInvoker marshals to the dispatcher.
			SafeGuiInvoker.TryInvoke(() =>
			{
				// Guards against changes that were queued to the dispatcher before Dispose ran, so
				// no new timer is created afterwards.
				if (_disposed)
					return;
				// The timer is created lazily on the first change, on the dispatcher thread.
				// Restarting it on each change turns a burst of changes under 250 ms apart into
				// one save, 250 ms after the last change.
				if (_changeDebounceTimer == null)
				{
					_changeDebounceTimer = new DispatcherTimer { Interval = _debounceInterval };
					_changeDebounceTimer.Tick += ChangeDebounceTimer_Tick;
				}
				_pendingSave = true;
				_changeDebounceTimer.Stop();
				_changeDebounceTimer.Start();
			}, true);
		}

		private void ChangeDebounceTimer_Tick(object sender, EventArgs e)
		{
			// Stopping the timer first means one tick per burst. FirePendingSave restarts it only
			// to retry.
			_changeDebounceTimer.Stop();
			FirePendingSave();
		}

		/// <summary>
		/// A tick with nothing pending does nothing. While a batch is open the save is put off by
		/// one more interval each time until the batch ends. The flag is cleared before the worker
		/// starts, so changes that arrive during a save set it again and schedule another save.
		/// </summary>
		private void FirePendingSave()
		{
			if (!_pendingSave)
				return;
			if (Subject.IsBatchActive)
			{
				// A batch is in progress; try again on the next tick.
				_changeDebounceTimer.Start();
				return;
			}
			_pendingSave = false;
			_ = Task.Run(SaveCurrentLibrary);
		}

		/// <summary>
		/// Runs on a worker thread. The batch keeps IsBatchActive true while the clone is taken and
		/// saved, so ticks in that time retry rather than start a second save. EndBatch runs even
		/// if Update throws, and the exception is published as an InsertExceptionEvent instead of
		/// escaping the discarded task.
		/// </summary>
		private void SaveCurrentLibrary()
		{
			try
			{
				Subject.BeginBatch();
				try
				{
					var tree = (RootFolder)Subject.Clone();
					_amendPresetProvider.Update(tree);
				}
				finally
				{
					Subject.EndBatch();
				}
			}
			catch (Exception ex)
			{
				_eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
				{
					Exception = ex,
					Details = "LibraryViewModel background autosave of preset library folder tree",
					Title = ex.Message
				});
			}
		}

		public void DragOver(Selectors.IDropInfo dropInfo)
		{
			// Only a WPF DataObject gets the Move effect; other payloads leave the effect
			// unchanged.
			if (dropInfo.Data is DataObject)
			{
				dropInfo.Effects = DragDropEffects.Move;
			}
		}

		public void Drop(Selectors.IDropInfo dropInfo)
		{
			if (!(dropInfo.Data is DataObject))
			{
				return;
			}
		}

		public void DragEnter(Selectors.IDropInfo dropInfo)
		{
		}

		public void DragLeave(Selectors.IDropInfo dropInfo)
		{
		}

		#region Properties
		private readonly IDriveModulePresetLibraryAmendable _amendPresetProvider;
		#endregion Properties

		#region IDisposable Support

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The timer is stopped and detached before the final save so that no later
					// tick can start a worker save.
					if (_changeDebounceTimer != null)
					{
						_changeDebounceTimer.Stop();
						_changeDebounceTimer.Tick -= ChangeDebounceTimer_Tick;
						_changeDebounceTimer = null;
					}
					// The tree is saved here whether or not a save is pending, so the latest edits
					// are written even if the debounce never fired. _disposed is set even when
					// this flush throws, so a second Dispose does not retry it.
					try
					{
						Subject.BeginBatch();
						try
						{
							Subject.Changed -= Subject_Changed;
							Subject.PropertyChanged -= Folder_PropertyChanged;
							_pendingSave = false;

							var tree = (RootFolder)Subject.Clone();
							_amendPresetProvider.Update(tree);
						}
						finally
						{
							Subject.EndBatch();
						}
					}
					catch (Exception ex)
					{
						_eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
						{
							Exception = ex,
							Details = "LibraryViewModel dispose flushing pending autosave",
							Title = ex.Message
						});
					}
				}
				_disposed = true;
			}
		}

		private bool _disposed = false;

		/// <summary>
		/// Dispose Implementation
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

	}

}
