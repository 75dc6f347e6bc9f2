/*
 * Drives the screen shown when no preset libraries exist by switching a bound View between an
 * input view and a progress view. The constructor gives the input view its create and browse
 * commands and its drop callbacks, then subscribes to command events and to aggregator events for
 * library removal and install outcomes. When more than one dropped file is approved, the files
 * become a sequential background task whose events can return the view to input. A single file
 * goes through the browse command's Install. View changes from handlers are marshalled through
 * SafeGuiInvoker, and the named regions are emptied at construction and whenever all libraries are
 * removed.
 */
using Prism.Events;
using Prism.Mvvm;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using CountlyAnalytics;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using System.IO;
using System;
using Daltetia.Host.Infrastructure.Events;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// With the shared creation policy, MEF hands out one instance per container, so every importer
    /// sees the same View and the same subscriptions.
    /// </summary>
    [Export(typeof(NoLibrariesConfigureViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NoLibrariesConfigureViewModel : BindableBase
    {
        private readonly NoLibsInputViewModel _inputView;
        private readonly IRegionViewRemovalProvider _regionProvider;
        private readonly IEventAggregator _eva;
        private BindableBase _view;
        private readonly InstallingLibrarysInputViewModel _installingLibsVm;
        /// <summary>
        /// Holds the task from the latest multi-file drop where every file was approved; all four
        /// install handlers detach through this field, so a later such drop replaces it.
        /// </summary>
        private ISequentialBackgroundTaskInstallLibrariesEvents _droppedFilesinstaller;
        private readonly ImportExternalFileIntoUserLibraryTaskFactory _importTaskFactory;
        private readonly BackgroundTasksViewModel _backgroundTasks;

        [ImportingConstructor]
        internal NoLibrariesConfigureViewModel(IEventAggregator eventAggregator, IRegionViewRemovalProvider regionProvider,
            ImportExternalFileIntoUserLibraryTaskFactory importTaskFactory,
            BackgroundTasksViewModel backgroundTasks, NoLibsInputViewModel inputView,
            CreateLibraryCommand createLibraryCommand, UserImportPresetLibraryCommand browseCommand,
            InstallingLibrarysInputViewModel installingLibsVm)
        {
            _backgroundTasks = backgroundTasks;

            _importTaskFactory = importTaskFactory;
            _installingLibsVm = installingLibsVm;
            _inputView = inputView;
            _inputView.NewCommand = createLibraryCommand;
            _inputView.BrowseCommand = browseCommand;
            // The input view calls back into ProcessDroppedFiles once the drop has been
            // authorized.
            _inputView.ProcessFiles = async r => await ProcessDroppedFiles(r);
            _inputView.AnalyzingDroppedFiles = AnalyzingDroppedFiles;
            _inputView.NewCommand.Started += NewCommand_Started;
            _inputView.IsError = false;
            _inputView.BrowseCommand.Installing += Installing;
            _inputView.BrowseCommand.InstallAborted += InstallAborted;
            _regionProvider = regionProvider;
            // ClearRegions also sets View to the input view, which the assignment below repeats.
            ClearRegions();
            _eva = eventAggregator;
            View = _inputView;
            // Resets the error flag, shows the input view and empties the regions, all on the UI
            // thread.
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(() =>
            {
                _inputView.IsError = false;
                View = _inputView;
                ClearRegions();
                return;
            }, ThreadOption.UIThread);


                // Any outcome other than Installed marks the input view as an error. The flag
                // stays set until a removal event, a completed multi-file task or a canceled one
                // with nothing installed resets it.
                _eva.GetEvent<PresetLibraryInstallationOutcomeEvent>().Subscribe(p =>
                {
                    if ((p.Outcome != Daltetia.ModuleConfig.InstallLibraryResult.Installed) && !_inputView.IsError)
                    {
                        _inputView.IsError = true;
                    }
                }
                ,ThreadOption.UIThread);
        }


        /// <summary>
        /// Shows the analysing message while dropped files are checked, and clears any earlier
        /// error on the progress view.
        /// </summary>
        private void AnalyzingDroppedFiles()
        {
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                _installingLibsVm.MessageLine1 = Properties.Resources.AnalysingDroppedLibrariesMsg;
                _installingLibsVm.MessageLine2 = string.Empty;
                _installingLibsVm.IsError = false;
                View = _installingLibsVm;
            });
        }
        public UserImportPresetLibraryCommand BrowseCommand { get; }
        public CreateLibraryCommand NewCommand { get; }

        /// <summary>
        /// Branches on the authorization summary and the approved count. For example, three
        /// approved files out of three build a sequential task, show a message formatted with 3 and
        /// enqueue the task. One approved file is handed to the browse command's Install instead.
        /// </summary>
        private async Task ProcessDroppedFiles(IFileDropListAuthorizationResult result)
        {
            Int32 DroppedFileCount;

                // Only these two states are handled; any other state returns without changing the
                // view.
                switch (result.State)
                {
                    case FileDropListAuthorizationSummary.AllApproved:
                        DroppedFileCount = result.ApprovedIFiles.Count;
                        // Counts of 0 and 1 both take the else branch, where First() needs at
                        // least one approved file.
                        if (DroppedFileCount > 1)
                        {
                            // The pause comes before the task is built, so whatever view is
                            // current stays visible for 1.5 seconds.
                            await Task.Delay(TimeSpan.FromSeconds(1.5));
                            ISequentialBackgroundTask seqTask = _importTaskFactory.Create(result.ApprovedIFiles);
                            // The cast requires the factory's task to implement the install-events
                            // interface; otherwise it throws InvalidCastException.
                            _droppedFilesinstaller = (ISequentialBackgroundTaskInstallLibrariesEvents)seqTask;
                            _droppedFilesinstaller.InstalledFirstItem += InstalledFirstItem;
                            _droppedFilesinstaller.TaskCanceled += InstallerCanceled;
                            _droppedFilesinstaller.TaskCompleted += InstallerCompleted;
                            _droppedFilesinstaller.TaskCancellationCommenced += InstallerCanceling;
                            _=SafeGuiInvoker.TryInvoke(() =>
                            {
                                _installingLibsVm.MessageLine1 = String.Format(Properties.Resources.InstallingDroppedLibraries, DroppedFileCount);
                                _installingLibsVm.MessageLine2 = Properties.Resources.SeeTasksOutputViewForMoreInfo;
                                _installingLibsVm.IsError = false;
                                View = _installingLibsVm;
                            });
                            // Handlers are attached and the message is set before enqueueing, so
                            // events raised once the task runs reach this class.
                            _backgroundTasks.Enqueue(seqTask);

                        }
                        else
                        {
                            String filepath = result.ApprovedIFiles.First().FullName;
                            // The browse command raises Installing and InstallAborted, which
                            // switch the view through the handlers below.
                            await _inputView.BrowseCommand.Install(result.ApprovedIFiles.First().FullName);
                        }
                        break;
                    // Some files of the drop were repudiated. The progress message is shown as an
                    // error, and no install handlers are attached, so this task never switches the
                    // view back to input.
                    case FileDropListAuthorizationSummary.ApprovedAndRepudiated:
                        DroppedFileCount = result.ApprovedIFiles.Count;
                        if (DroppedFileCount > 1)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1.5));
                            ISequentialBackgroundTask seqTask = _importTaskFactory.Create(result.ApprovedIFiles);

                            _=SafeGuiInvoker.TryInvoke(() =>
                            {
                                _installingLibsVm.MessageLine1 = String.Format(Properties.Resources.InstallingDroppedLibraries, DroppedFileCount);
                                _installingLibsVm.MessageLine2 = Properties.Resources.SeeTasksOutputViewForMoreInfo;
                                _installingLibsVm.IsError = true;
                                View = _installingLibsVm;
                            });

                            _backgroundTasks.Enqueue(seqTask);


                        }
                        else
                        {
                            await _inputView.BrowseCommand.Install(result.ApprovedIFiles.First().FullName);
                        }

                        break;
                }
        }

        /// <summary>
        /// Shows the canceling message but leaves the error flag as it is.
        /// </summary>
        private void InstallerCanceling(object sender, EventArgs e)
        {
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                _installingLibsVm.MessageLine1 = Properties.Resources.CancelingLibraryInstallation;
                _installingLibsVm.MessageLine2 = string.Empty;
                View = _installingLibsVm;
            });
        }

        /// <summary>
        /// Detaches every handler so that this task's later events are ignored, then reports on the
        /// UI thread. The input view's error flag ends up true when any item failed.
        /// </summary>
        private void InstallerCompleted(object sender, InstallLibrariesReportEventArgs e)
        {
            _droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem;
            _droppedFilesinstaller.TaskCanceled -= InstallerCanceled;
            _droppedFilesinstaller.TaskCompleted -= InstallerCompleted;
            _droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;
            if (e.InstalledItems.Any())
            {
                throw new System.InvalidOperationException();
            }
            // The progress view's error flag mirrors whether any item was unsuccessful. This
            // assignment runs outside the UI invoke.
            _installingLibsVm.IsError = e.UnsuccessfulItems.Any();
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                _inputView.IsError = false;
                if (!e.InstalledItems.Any())
                {
                    _inputView.IsError = e.UnsuccessfulItems.Any();
                    View = _inputView;
                }
            });
        }

        /// <summary>
        /// Detaches the same four handlers as on completion.
        /// </summary>
        private void InstallerCanceled(object sender, InstallLibrariesReportEventArgs e)
        {
            _droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem;
            _droppedFilesinstaller.TaskCanceled -= InstallerCanceled;
            _droppedFilesinstaller.TaskCompleted -= InstallerCompleted;
            _droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;

            // If some items were installed before the cancel, the view stays where it is;
            // otherwise the input view returns, flagged if any item failed.
            if (!e.InstalledItems.Any())
            {
                _=SafeGuiInvoker.TryInvoke(() => 
                {
                    // The reset is followed at once by the real value, so the flag raises one
                    // change notification only when failures exist.
                    _inputView.IsError = false;
                    _inputView.IsError = e.UnsuccessfulItems.Any();
                    View = _inputView;
                });
            }
        }


        /// <summary>
        /// Once the first library is installed, all handlers come off. A later completion or cancel
        /// of the same task therefore no longer switches the view back to input.
        /// </summary>
        private void InstalledFirstItem(object sender, EventArgs e)
        {
            _droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem;
            _droppedFilesinstaller.TaskCanceled -= InstallerCanceled;
            _droppedFilesinstaller.TaskCompleted -= InstallerCompleted;
            _droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;
        }

        /// <summary>
        /// A single-file install that was aborted returns to the input view, and the error flag is
        /// left unchanged.
        /// </summary>
        private void InstallAborted(object sender, EventArgs e)
        {
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                View = _inputView;
            });
        }


        /// <summary>
        /// Shows the single-library message with the file name the browse command selected.
        /// </summary>
        private void Installing(object sender, EventArgs e)
        {
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                _installingLibsVm.MessageLine1 = string.Format(Properties.Resources.InstallingSingleLibraryMsg, _inputView.BrowseCommand.SelectedFileName);
                _installingLibsVm.MessageLine2 = string.Empty;
                _installingLibsVm.IsError = false;
                View = _installingLibsVm;
            });
        }


        /// <summary>
        /// Shows the creating message while a new library is being made.
        /// </summary>
        private void NewCommand_Started(object sender, EventArgs e)
        {
            _=SafeGuiInvoker.TryInvoke(() =>
            {
                _installingLibsVm.MessageLine1 = Properties.Resources.CreatingLibraryMsg;
                _installingLibsVm.MessageLine2 = string.Empty;
                _installingLibsVm.IsError = false;
                View = _installingLibsVm;
            });
        }

        /// <summary>
        /// The bound content: either the input view or the progress view. Its setter is private, so
        /// only this class switches it, and SetProperty raises a change only when the instance
        /// differs.
        /// </summary>
        public BindableBase View
        {
            get => _view;
            private set => SetProperty(ref _view, value);
        }

        /// <summary>
        /// Removes every view from each named region, then returns View to the input view.
        /// </summary>
        private void ClearRegions()
        {
            _regionProvider.RemoveAll("user.preset.all");
            _regionProvider.RemoveAll("user.preset.toolbar.region");
            _regionProvider.RemoveAll("user.preset.channel.strip.region");
            _regionProvider.RemoveAll("user.preset.eq.graph.region1");
            _regionProvider.RemoveAll("user.preset.eq.graph.region2");
            _regionProvider.RemoveAll("user.preset.modules");
            _regionProvider.RemoveAll("user.preset.device.memory");
            _regionProvider.RemoveAll("user.preset.repository.device.apply");
            _regionProvider.RemoveAll("user.preset.repository.module.apply");
            _regionProvider.RemoveAll("user.selected.item.properties.region.1");
            _regionProvider.RemoveAll("user.selected.item.properties.region.2");
            _regionProvider.RemoveAll("user.preset.repo.levels.top");
            _regionProvider.RemoveAll("user.preset.epo.levels.bottom");
            View = _inputView;
        }
    }
}
