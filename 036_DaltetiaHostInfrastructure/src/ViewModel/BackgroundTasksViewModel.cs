/*
 * Runs background tasks one at a time in enqueue order and exposes them to the UI. Enqueue starts
 * a task when none is running or else wraps it as pending; the task's Completed, Failed or
 * Cancelled callback detaches and disposes it, posts any result view model to the results list,
 * and starts the next pending one. A single lock object guards the running task, its wrapper, the
 * cancellation source and the pending list; the callbacks and StartNext take it again while
 * already holding it, which Monitor allows on the same thread. Bound collections and properties
 * are changed through SafeGuiInvoker, and each running task gets a new CancellationTokenSource
 * that the cancel command uses.
 */
using Prism.Commands;
using Prism.Mvvm;
using Daltetia.Branding;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows.Data;

namespace Daltetia.Host.Infrastructure.ViewModel
{
    /// <summary>
    /// Shared MEF part, so every importer sees the same queue and result list.
    /// </summary>
    [Export(typeof(BackgroundTasksViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BackgroundTasksViewModel : BindableBase
    {
        public BackgroundTasksViewModel()
        {    
            _taskExecPadlock = new object();
            _pendingSequentialTasks = new ObservableCollection<PendingSequentialTaskWrapperViewModel>();
            _parallelTasks = new ObservableCollection<BindableBase>();
            _taskResults = new ObservableCollection<object>();
            // Bindings see the private collections through these default views.
            ParallelTasks = CollectionViewSource.GetDefaultView(_parallelTasks);
            PendingSequentialTasks = CollectionViewSource.GetDefaultView(_pendingSequentialTasks);
            TaskResults = CollectionViewSource.GetDefaultView(_taskResults);

            // Cancel is enabled only while a token source exists and has not been cancelled, that
            // is between StartTask and either a cancel request or StartNext clearing the source.
            CancelTaskCommand = new DelegateCommand(
                () => CancelSequentionTask(), () => _cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested);

            DeletePendingSequentialTaskCommand = new DelegateCommand<PendingSequentialTaskWrapperViewModel>(Delete);
        }



        public ISequentialBackgroundTask CurrentExecutingSequentialTask => _executingSequentialBackgroundTask;

        #region Commands & Related Code

        /// <summary>
        /// A wrapper no longer in the list, because it was already started or deleted, is ignored;
        /// otherwise its task is disposed and dropped without ever starting.
        /// </summary>
        private void Delete(PendingSequentialTaskWrapperViewModel wrapper)
        {
            lock(_taskExecPadlock)
            {
                if(!_pendingSequentialTasks.Contains(wrapper))
                {
                    return;
                }
                wrapper.Task.DisposeOf();
                wrapper.Task = null;
                _pendingSequentialTasks.Remove(wrapper);
            }
        }

        /// <summary>
        /// Only flags the running wrapper and signals the token; the teardown waits until the task
        /// calls its Cancelled callback.
        /// </summary>
        private void CancelSequentionTask()
        {
            lock(_taskExecPadlock)
            {
                if (_executingSequentialTaskVm == null)
                {
                    return;
                }
                _executingSequentialTaskVm.IsCancelling = true;
                _cancellationTokenSource.Cancel();
            }
            // Raised after the lock is released; the command now sees the token as cancelled and
            // disables itself.
            CancelTaskCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand CancelTaskCommand { get; }
        public DelegateCommand<PendingSequentialTaskWrapperViewModel> DeletePendingSequentialTaskCommand { get; }

        #endregion

        #region various visual state properties

        public ExecutingSequentialTaskWrapperViewModel ExecutingSequentialTask
        {
            get => _executingSequentialTaskVm;
            private set => SetProperty(ref _executingSequentialTaskVm, value);
        }

        /// <summary>
        /// Computed rather than stored, so bindings learn of a change only when PropertyChanged is
        /// raised for it, as StartTask and StartNext do.
        /// </summary>
        public bool IsExecutingTasks
        {
            get
            {
                if (_executingSequentialTaskVm != null)
                {
                    return true;
                }

                if (_parallelTasks.Any())
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            // Raises PropertyChanged on every set, even when the value is unchanged, unlike the
            // SetProperty-backed properties.
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public bool IsAttentionRequired
        {
            get => _isAttentionRequired;
            private set => SetProperty(ref _isAttentionRequired, value);
        }

        public ICollectionView PendingSequentialTasks { get; }
		public ICollectionView TaskResults { get; }
        public ICollectionView ParallelTasks { get; }


        #endregion

        #region Task execution


        /// <summary>
        /// Every caller holds the lock here; the callbacks and the progress wrapper are attached
        /// before Start, so a task that ends at once still reaches them.
        /// </summary>
        void StartTask(ISequentialBackgroundTask task)
        {
            _executingSequentialBackgroundTask = task;
            ExecutingSequentialTask = new ExecutingSequentialTaskWrapperViewModel(task);
            _cancellationTokenSource = new CancellationTokenSource();
            task.Cancelled = () => Cancelled();
            task.Completed = () => Completed();
            task.Failed = () => Failed();
            task.Start(_cancellationTokenSource.Token);
            // DelegateCommand does not requery by itself: the new token makes the task cancellable.
            CancelTaskCommand.RaiseCanExecuteChanged();

            //fix for execute tasks on the ribbon not showing up when gui is used from the older MP1 or MG3
            SafeGuiInvoker.TryInvoke(() =>
            {
                RaisePropertyChanged(nameof(IsExecutingTasks));
            });
        }

        /// <summary>
        /// Example: enqueuing A then B starts A and lists B as pending; when A reports Completed, B
        /// is taken off the list and started.
        /// </summary>
        public void Enqueue(ISequentialBackgroundTask task)
        {
            lock(_taskExecPadlock)
            {
                if (ExecutingSequentialTask == null)
                {
                    StartTask(task);
                }
                else
                {
                    _pendingSequentialTasks.Add(new PendingSequentialTaskWrapperViewModel(task));
                }
            }
        }

        private void Failed()
        {
            lock(_taskExecPadlock)
            {
                // A failing task must supply a result view model; the check throws before any
                // cleanup, leaving the task as the current one.
                var vm = _executingSequentialBackgroundTask.ResultViewModel;
                if (vm == null)
                {
                    throw new InvalidOperationException("Expecting a view model describing the task failure");
                }

                // The callbacks are detached before disposal so the finished task no longer points
                // back into this view model.
                _executingSequentialBackgroundTask.Cancelled = null;
                _executingSequentialBackgroundTask.Completed = null;
                _executingSequentialBackgroundTask.Failed = null;
                _executingSequentialBackgroundTask.DisposeOf();
                _executingSequentialBackgroundTask = null;

                ExecutingSequentialTask.DisposeOf();
                ExecutingSequentialTask = null;
                SafeGuiInvoker.TryInvoke(() =>
                {
                    // The newest result goes first, and only failures raise the attention flag.
                    _taskResults.Insert(0, vm);
                    IsAttentionRequired = true;
                });

                StartNext();
            }
        }

        private void Completed()
        {
            lock(_taskExecPadlock)
            {
                // A completed task may have no result view model, in which case nothing is added
                // to the results.
                var vm = _executingSequentialBackgroundTask.ResultViewModel;

                _executingSequentialBackgroundTask.Cancelled = null;
                _executingSequentialBackgroundTask.Completed = null;
                _executingSequentialBackgroundTask.Failed = null;
                _executingSequentialBackgroundTask.DisposeOf();
                _executingSequentialBackgroundTask = null;

                ExecutingSequentialTask.DisposeOf();
                ExecutingSequentialTask = null;
                if(vm != null)
                {
				    SafeGuiInvoker.TryInvoke(() => _taskResults.Insert(0, vm));
			    }

                StartNext();
            }
        }

        /// <summary>
        /// Called from inside the callbacks' lock; the same thread re-enters it without blocking.
        /// </summary>
        private void StartNext()
        {
            lock(_taskExecPadlock)
            {
                // The finished task's token no longer cancels anything.
                _cancellationTokenSource = null;
                if (_pendingSequentialTasks.Any())
                {
                    // The wrapper itself is taken off on the UI thread (the list is bound there)
                    // before the lock is released, so no other caller can see it as pending once
                    // it starts; with no UI dispatcher it is taken off here.
                    var wrapper = _pendingSequentialTasks[0];
                    if (!SafeGuiInvoker.TryInvoke(() => _pendingSequentialTasks.Remove(wrapper)))
                    {
                        _pendingSequentialTasks.Remove(wrapper);
                    }
                    StartTask(wrapper.Task);
                }
                
                //fix for execute tasks on the ribbon not showing up when gui is used from the older MP1 or MG3
                SafeGuiInvoker.TryInvoke(() =>
                {
                    RaisePropertyChanged(nameof(IsExecutingTasks));
                });
                // Runs even when the queue is empty, so cancel turns off once the last task has
                // finished.
                CancelTaskCommand.RaiseCanExecuteChanged();
            }
        }

        private void Cancelled()
        {
            lock(_taskExecPadlock)
            {
                _executingSequentialBackgroundTask.Cancelled = null;
                _executingSequentialBackgroundTask.Completed = null;
                _executingSequentialBackgroundTask.Failed = null;
                // A cancelled task gets CleanUp before disposal and adds no result entry.
                _executingSequentialBackgroundTask.CleanUp();
                _executingSequentialBackgroundTask.DisposeOf();
                _executingSequentialBackgroundTask = null;

                ExecutingSequentialTask.DisposeOf();
                ExecutingSequentialTask = null;

                StartNext();
            }
        }

        #endregion

        #region Fields

        private bool _isOpen;
        private ISequentialBackgroundTask _executingSequentialBackgroundTask;
        private readonly object _taskExecPadlock;
        private ExecutingSequentialTaskWrapperViewModel _executingSequentialTaskVm;
        private readonly ObservableCollection<object> _taskResults;
        private readonly ObservableCollection<PendingSequentialTaskWrapperViewModel> _pendingSequentialTasks;
        private readonly ObservableCollection<BindableBase> _parallelTasks;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isAttentionRequired;

        #endregion
    }

    /// <summary>
    /// Mirrors one running task's title, progress and progress message for binding; the task's
    /// progress callbacks are marshalled to the UI thread through SafeGuiInvoker.Invoke.
    /// </summary>
    public sealed class ExecutingSequentialTaskWrapperViewModel : BindableBase, IDisposable
    {
        internal ExecutingSequentialTaskWrapperViewModel(ISequentialBackgroundTask task)
        {
            ProgressMessage = string.Empty;
            Progress = 0;
            _task = task;
            Title = _task.Title;
            _task.ProgressChanged = p => SafeGuiInvoker.Invoke(() => Progress = p);
            _task.ProgressMessageChanged = p => SafeGuiInvoker.Invoke(() => ProgressMessage = p);
        }

        public string Title { get; }

        public string ProgressMessage
        {
            get => _progressMessage;
            set => SetProperty(ref _progressMessage, value);
        }

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool IsCancelling
        {
            get => _isCancelling;
            set => SetProperty(ref _isCancelling, value);
        }

        /// <summary>
        /// Detaches the progress callbacks so updates from a finished task stop reaching this view
        /// model; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_task != null)
            {
                _task.ProgressChanged = null;
                _task.ProgressMessageChanged = null;
                _task = null;
            }
        }

        private ISequentialBackgroundTask _task;
        private string _progressMessage;
        private int _progress;
        private bool _isCancelling;
    }

    /// <summary>
    /// Holds a queued task with its title and summary copied when it is enqueued; Delete sets Task
    /// to null when the entry is removed.
    /// </summary>
    public sealed class PendingSequentialTaskWrapperViewModel : BindableBase
    {
        public ISequentialBackgroundTask Task { get; set; }
        public string Title { get; private set; }
        public string Summary { get; private set; }

        internal PendingSequentialTaskWrapperViewModel(ISequentialBackgroundTask task)
        {
            Task = task;
            Title = task.Title;
            Summary = task.Summary;
        }
    }
}
