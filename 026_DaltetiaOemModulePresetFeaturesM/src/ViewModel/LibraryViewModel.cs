/*
 * Exposes a preset library's root folder tree for editing and saves changes to it automatically.
 * Each Changed event from the tree is marshalled to the GUI thread and restarts a 250 ms
 * DispatcherTimer. When the timer ticks, a clone of the tree is saved on a background task, inside
 * BeginBatch/EndBatch. The save is put off while a batch is active, and a failure is published as
 * an InsertExceptionEvent. Dispose stops the timer, detaches handlers and writes any save still
 * pending synchronously. The single provider passed in is also cast to the amend and provisional
 * interfaces.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Wraps a <see cref="RootFolder"/> tree with UI state (name, edit-name mode,
    /// selection), drag target behaviour, autosave-on-change (debounced), and an
    /// optional select command.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("OEM Lib: {Name,nq}")]
    internal sealed class LibraryViewModel : BindableBase, IDropTarget, IDisposable
    {
        /// <summary>
        /// Debounce window: changes less than 250 ms apart collapse into one save 250 ms after the
        /// last of them.
        /// </summary>
        private static readonly TimeSpan _debounceInterval = TimeSpan.FromMilliseconds(250);

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The same object as the library passed to the constructor, reached by a cast.
        /// </summary>
        private readonly IDriveModulePresetLibraryAmendable _amendPresetProvider;
        private string _name;
        private bool _isEditingName;
        private bool _isDisposed;
        private DispatcherTimer _changeDebounceTimer;
        /// <summary>
        /// Set by every change and cleared just before a save starts; Dispose reads it to decide
        /// whether to flush.
        /// </summary>
        private bool _pendingSave;
        private bool _isSelected;

        public IMasterDriveModulePresetLibraryProvider PresetProvider { get; }
        public IProvisionalPresetRepositoryProvider ProvisionalPresetProvider { get; }
        public RootFolder Subject { get; }
        public int MaxFolderLevel { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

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

        public bool IsEditingName
        {
            get => _isEditingName;
            set => SetProperty(ref _isEditingName, value);
        }

        public ICommand SelectCommand { get; internal set; }
        public ICommand EditNameCommand { get; }

        public LibraryViewModel(IMasterDriveModulePresetLibraryProvider library, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Direct casts: a provider lacking either interface makes the constructor throw
            // InvalidCastException.
            _amendPresetProvider = (IDriveModulePresetLibraryAmendable)library;
            ProvisionalPresetProvider = (IProvisionalPresetRepositoryProvider)library;
            MaxFolderLevel = _amendPresetProvider.Constraints.MaxFolderLevel;
            PresetProvider = library;
            Subject = library.FetchFolderTree();
            _name = Subject.Name;

            Subject.PropertyChanged += Folder_PropertyChanged;
            MaxFolderLevel = _amendPresetProvider.Constraints.MaxFolderLevel;

            EditNameCommand = new DelegateCommand(() => IsEditingName = true);
            // Feeds the debounced autosave; unhooked in Dispose.
            Subject.Changed += Subject_Changed;
        }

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

        private void Subject_Changed(object sender, EventArgs e)
        {
            // Marshal to the GUI thread
            SafeGuiInvoker.TryInvoke(() =>
            {
                // Once disposed, no timer is created or restarted, so Dispose's cleanup is not
                // undone.
                if (_isDisposed) return;

                if (_changeDebounceTimer == null)
                {
                    // Created lazily on the GUI thread, so the DispatcherTimer ticks on that
                    // thread's dispatcher.
                    _changeDebounceTimer = new DispatcherTimer { Interval = _debounceInterval };
                    _changeDebounceTimer.Tick += ChangeDebounceTimer_Tick;
                }

                _pendingSave = true;
                // Stop then Start resets the countdown. Example: changes at 0, 100 and 200 ms
                // produce a single tick at 450 ms.
                _changeDebounceTimer.Stop();
                _changeDebounceTimer.Start();
            }, true);
        }

        private void ChangeDebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopped so the timer does not keep ticking every interval; FirePendingSave restarts
            // it only when it must retry.
            _changeDebounceTimer.Stop();
            FirePendingSave();
        }

        private void FirePendingSave()
        {
            if (!_pendingSave) return;
            // While the tree is in a batch, for instance during a background save still running,
            // the save is retried after another interval and _pendingSave stays true.
            if (Subject.IsBatchActive)
            {
                _changeDebounceTimer.Start();
                return;
            }
            // Cleared before the task starts, so a change made during the save schedules a new
            // one.
            _pendingSave = false;

            Task.Run(() =>
            {
                try
                {
                    // The batch spans cloning and saving; a tick that sees IsBatchActive meanwhile
                    // defers rather than starting an overlapping save.
                    Subject.BeginBatch();
                    try
                    {
                        // The provider receives a clone, not the live tree bound to the UI.
                        var modelToSave = (RootFolder)Subject.Clone();
                        _amendPresetProvider.Update(modelToSave);
                    }
                    finally
                    {
                        Subject.EndBatch();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, and _pendingSave is already false, so the
                    // failed save is retried only after the next change.
                    _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(
                        new LogExceptionInfo
                        {
                            Exception = ex,
                            Details = "OEM LibraryViewModel background autosave of preset library folder tree",
                            Title = ex.Message
                        });
                }
            });
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // Only DriveModule data gets the highlight and Copy effect; other data keeps the
            // library's default effects.
            if (dropInfo.Data is DriveModule)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is DriveModule driveModule)
            {
                // drop operations from preset explorer not supported
                return;
            }
        }

        public void DragEnter(IDropInfo dropInfo)
        {
            // do nothing
        }

        public void DragLeave(IDropInfo dropInfo)
        {
            // do nothing
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Stopped and detached first, so no tick can start a background save while the
                    // flush below runs.
                    if (_changeDebounceTimer != null)
                    {
                        _changeDebounceTimer.Stop();
                        _changeDebounceTimer.Tick -= ChangeDebounceTimer_Tick;
                        _changeDebounceTimer = null;
                    }
                    if (Subject is not null)
                    {
                        try
                        {
                            Subject.BeginBatch();
                            try
                            {
                                // Handlers are removed inside the batch, before the flush, so the
                                // flush itself cannot schedule another save.
                                Subject.Changed -= Subject_Changed;
                                Subject.PropertyChanged -= Folder_PropertyChanged;
                                // Writes the last change synchronously on the calling thread
                                // instead of waiting for a tick.
                                if (_pendingSave)
                                {
                                    _pendingSave = false;
                                    _amendPresetProvider.Update((RootFolder)Subject.Clone());
                                }
                            }
                            finally
                            {
                                Subject.EndBatch();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Flush failures are published, not thrown, so _isDisposed is still
                            // set below.
                            _eventAggregator?.GetEvent<InsertExceptionEvent>().Publish(
                                new LogExceptionInfo
                                {
                                    Exception = ex,
                                    Details = "OEM LibraryViewModel dispose flushing pending autosave",
                                    Title = ex.Message
                                });
                        }
                    }
                }

                _isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
