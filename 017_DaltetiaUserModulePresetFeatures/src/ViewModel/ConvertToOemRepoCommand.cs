/*
 * Queues a background job that converts a user preset library into a master library and installs
 * it. ConvertToOemRepoCommand tracks a target LibraryViewModel and re-raises CanExecuteChanged in
 * three cases: when the pending task queue changes, when the target changes, and when the target's
 * provider turns ready or not ready. Execute enqueues a ConvertToOemLibraryTask. That task copies
 * the library to a temporary file, converts the file, installs it and reports progress at 10, 40,
 * 70 and 100. On success it publishes MasterLibraryInstalledEvent; an exception inside the work or
 * any result other than Installed ends in Cancelled.
 */
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.Security;
using Daltetia.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared part, so the single instance holds the current Target and stays subscribed to the
    /// task queue.
    /// </summary>
    [Export(typeof(ConvertToOemRepoCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConvertToOemRepoCommand : ICommand
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITemporaryFilesProvider _tempFileProvider;
        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _converterFactory;
        private readonly ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> _installerFactory;
        private readonly BackgroundTasksViewModel _tasks;
        private LibraryViewModel _target;

        [ImportingConstructor]
        public ConvertToOemRepoCommand(BackgroundTasksViewModel tasks, ITemporaryFilesProvider tempFileProvider, IEventAggregator eventAggregator, ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> installerFactory, ExportFactory<IConvertUser2MasterPresetRepoProvider> converterFactory)
        {
            _eventAggregator = eventAggregator;
            _installerFactory = installerFactory;
            _tempFileProvider = tempFileProvider;
            _converterFactory = converterFactory;
            _tasks = tasks;
            // Lets bound controls re-query CanExecute whenever the pending queue changes.
            _tasks.PendingSequentialTasks.CollectionChanged += PendingSequentialTasks_CollectionChanged;
        }

        private void PendingSequentialTasks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Requires a power user, a target and a ready provider. If a conversion of a different
        /// library is executing, the result follows that library's readiness; otherwise the target
        /// must not already be pending. For example, with A as the target and B converting, the
        /// result is B's IsReady.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (!CurrentUserSecuityPrincipal.IsPowerUser)
                return false;
            if (_target == null)
                return false;
            if (!_target.Subject.Provider.IsReady)
                return false;

            if (_tasks.CurrentExecutingSequentialTask is ConvertToOemLibraryTask task)
                if (task.Target != Target)
                    return task.Target.Subject.Provider.IsReady;

            // Looks only at pending tasks; the executing task is handled above.
            bool isAlreadyAdded = _tasks.PendingSequentialTasks.SourceCollection.OfType<ConvertToOemLibraryTask>().Any(i => i.Target == Target);

            return !isAlreadyAdded;
        }

        public void Execute(object parameter)
        {
            // Each execution gets a fresh temporary file, which the task disposes in its
            // conversion block.
            var task = new ConvertToOemLibraryTask(
                "Converting " + Target.Subject.Root.Name,
                "Converting to master library",
                _eventAggregator,
                Target,
                _installerFactory,
                _converterFactory,
                _tempFileProvider.Create());

            _tasks.Enqueue(task);
            // Lets bound controls re-query CanExecute once the task has been enqueued.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The setter moves the Ready/NotReady handlers from the old provider to the new one, so
        /// readiness changes of the current target refresh the command.
        /// </summary>
        internal LibraryViewModel Target
        {
            get => _target;
            set
            {
                if (_target != null && _target != value)
                {
                    _target.Subject.Provider.Ready -= Provider_Ready;
                    _target.Subject.Provider.NotReady -= Provider_NotReady;
                }
                _target = value;
                if (_target != null)
                {
                    _target.Subject.Provider.Ready += Provider_Ready;
                    _target.Subject.Provider.NotReady += Provider_NotReady;
                }
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Provider_NotReady(object sender, EventArgs e)
        {
            // Raises the event through SafeGuiInvoker, so CanExecuteChanged handlers run by way of
            // the GUI invoker.
            SafeGuiInvoker.TryInvoke(() =>
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }, true);
        }

        private void Provider_Ready(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }, true);
        }
    }

    /// <summary>
    /// One queued conversion. The progress and outcome callbacks must be set before Start, because
    /// Convert calls them without null checks.
    /// </summary>
    internal sealed class ConvertToOemLibraryTask : ISequentialBackgroundTask
    {
        private readonly ITemporaryFile _workingFile;
        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _converterFactory;
        private readonly ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> _installerFactory;
        private readonly IEventAggregator _eva;

        public ConvertToOemLibraryTask(string title, string summary, IEventAggregator eva, LibraryViewModel target, ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> installerFactory, ExportFactory<IConvertUser2MasterPresetRepoProvider> converterFactory, ITemporaryFile workingFile)
        {
            Title = title;
            Summary = summary;
            _eva = eva;
            Target = target;
            _workingFile = workingFile;
            _installerFactory = installerFactory;
            _converterFactory = converterFactory;
        }

        public LibraryViewModel Target { get; }
        public string Title { get; }
        public string Summary { get; }
        /// <summary>
        /// No result view is offered after the task finishes.
        /// </summary>
        public object ResultViewModel => null;
        public Action<int> ProgressChanged { get; set; }
        public Action<string> ProgressMessageChanged { get; set; }
        public Action Completed { get; set; }
        public Action Cancelled { get; set; }
        public Action Failed { get; set; }

        /// <summary>
        /// Nothing to release here; the working file is disposed inside Convert.
        /// </summary>
        public void CleanUp()
        {
        }

        /// <summary>
        /// Returns at once; Convert schedules the actual work on the thread pool.
        /// </summary>
        public void Start(CancellationToken token)
        {
            Task.Run(() => Convert(token));
        }

        /// <summary>
        /// The local function holds the whole pipeline, so the Task.Run below can wrap it in a
        /// single try/catch.
        /// </summary>
        internal void Convert(CancellationToken token)
        {
            void task()
            {
                ProgressChanged(10);
                ProgressMessageChanged("Preparing resources....");
                // Pauses each stage for 3 seconds only while a debugger is attached; runs without
                // a debugger have no delay.
                if (System.Diagnostics.Debugger.IsAttached)
                    Task.Delay(3000).Wait();
                // Works on a copy, so the conversion and install below use the temporary file
                // rather than the source library.
                Target.Subject.Provider.CopyTo(_workingFile.FullName);
                // Cancellation is checked only between stages; the install step is the only one
                // that receives the token itself.
                if (token.IsCancellationRequested)
                {
                    Cancelled();
                    return;
                }
                using (var converterProvider = _converterFactory.CreateExport())
                {
                    using (var installer = _installerFactory.CreateExport())
                    {
                        using (_workingFile)
                        {
                            ProgressChanged(40);
                            ProgressMessageChanged("Converting library....");
                            if (System.Diagnostics.Debugger.IsAttached)
                                Task.Delay(3000).Wait();
                            ((IConvertPresetRepoProvider)converterProvider.Value).Convert(_workingFile.FullName);
                            if (token.IsCancellationRequested)
                            {
                                Cancelled();
                                return;
                            }

                            ProgressChanged(70);
                            ProgressMessageChanged("Installing library....");
                            if (System.Diagnostics.Debugger.IsAttached)
                                Task.Delay(3000).Wait();
                            // The installer receives the token, so it can return Canceled on its
                            // own.
                            var result = installer.Value.Execute(_workingFile.FullName, token);
                            switch (result.Result)
                            {
                                // Reports 100%, waits 100 ms, calls Completed, and only then
                                // publishes the installed provider.
                                case InstallLibraryResult.Installed:
                                    ProgressMessageChanged("Installed");
                                    ProgressChanged(100);
                                    Task.Delay(100).Wait();
                                    Completed();
                                    _eva.GetEvent<MasterLibraryInstalledEvent>().Publish(result.Provider);
                                    break;
                                case InstallLibraryResult.Canceled:
                                    Cancelled();
                                    break;
                                // Any result other than Installed is reported as a cancellation.
                                default:
                                    Cancelled();
                                    break;
                            }
                        }
                    }
                }
            }
            Task.Run(() =>
            {
                try
                {
                    task();
                }
                catch (Exception)
                {
                    // An exception in any stage is turned into a cancellation.
                    Cancelled();
                }
            });
        }
    }
}
