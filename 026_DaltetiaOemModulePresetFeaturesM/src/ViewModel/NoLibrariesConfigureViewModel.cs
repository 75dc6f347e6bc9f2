/*
 * Manages the screen shown when no preset library exists. A single child view model sits in View,
 * and the code switches it between the drop/browse input view and a progress view as libraries are
 * analysed, created, installed or canceled. The constructor hooks the input view's commands and
 * drop callbacks to handlers here. It also subscribes to two aggregator events, one that resets
 * the screen and one that flags a failed install. Dropped files go through ProcessDroppedFiles on
 * a worker thread. Several approved files become one queued sequential background task whose
 * events are tracked in _droppedFilesinstaller, while a single file goes to the browse command's
 * Install.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Properties;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{

    /// <summary>
    /// Exported as a shared MEF part, so every importer receives the same instance and sees the
    /// same View.
    /// </summary>
    [Export(typeof(NoLibrariesConfigureViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NoLibrariesConfigureViewModel : BindableBase
    {
        /// <summary>
        /// Takes all collaborators from MEF. It wires the input view's callbacks before the
        /// aggregator subscriptions, so a drop or command can already switch View once construction
        /// returns.
        /// </summary>
        [ImportingConstructor]
        internal NoLibrariesConfigureViewModel(
            IEventAggregator eventAggregator  ,
            IRegionViewRemovalProvider  regionProvider                    ,
            ImportExternalFileIntoOemLibraryTaskFactory importTaskFactory ,
            BackgroundTasksViewModel backgroundTasks                      ,
            NoLibsInputViewModel inputView                                ,
            CreateLibraryCommand createLibraryCommand                     ,
            OemImportPresetLibraryCommand  browseCommand                  ,
            InstallingLibrarysInputViewModel installingLibsVm
            )
        {
            _backgroundTasks = backgroundTasks;
            _importTaskFactory = importTaskFactory;
            _installingLibsVm = installingLibsVm;
            _inputView = inputView;
            _inputView.NewCommand       = createLibraryCommand;
            _inputView.BrowseCommand    = browseCommand;
            // Task.Run moves the delay, factory call and enqueueing off the calling thread. This
            // is why the handlers below push view changes through SafeGuiInvoker.TryInvoke.
            _inputView.ProcessFiles     = async r=>await Task.Run(()=>ProcessDroppedFiles(r ));
            _inputView.AnalyzingDroppedFiles = AnalyzingDroppedFiles;
            _inputView.NewCommand.Started+=NewCommand_Started;
            _inputView.IsError=false;
            _inputView.BrowseCommand.Installing        += Installing;
            _inputView.BrowseCommand.InstallAborted    += InstallAborted;

            _regionProvider      = regionProvider;

            // ClearRegions also sets View to the input view, so View is never null after
            // construction.
            ClearRegions();

            _eva                 = eventAggregator;
            View = _inputView;

            // When every library is removed, the error flag is cleared, the input view comes back
            // and the preset regions are emptied again.
            _eva.GetEvent<AllLibrariesRemovedEvent>().Subscribe(
                                            action:()=>
                                            {
                                                this._inputView.IsError = false;
                                                this.View =  _inputView;
                                                ClearRegions();
                                            },
                                            ThreadOption.UIThread
                                                               );


            // Any outcome other than Installed sets the input view's error flag. Nothing in this
            // handler clears it; that happens only in the reset paths above and in the installer
            // handlers.
            _eva.GetEvent<PresetLibraryInstallationOutcomeEvent>()
                .Subscribe(
                    p =>
                    {
                        if(p.Outcome != InstallLibraryResult.Installed &&
                           !_inputView.IsError)
                            
                        {
                            _inputView.IsError = true;
                        }
                       
                    }
                    ,ThreadOption.UIThread);
        }
        /// <summary>
        /// Called by the input view while dropped files are being checked. It shows the progress
        /// view with an analysing message and no error.
        /// </summary>
        private void AnalyzingDroppedFiles()
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                this._installingLibsVm.MessageLine1  = Resources.AnalysingDroppedLibrariesMsg ;
                this._installingLibsVm.MessageLine2  = string.Empty;
                this._installingLibsVm.IsError       = false ;
                View = _installingLibsVm;
            },true);

        }

        public OemImportPresetLibraryCommand BrowseCommand { get; }
        public CreateLibraryCommand NewCommand { get; }

        /// <summary>
        /// Handles only the two approved states; any other state throws
        /// ArgumentOutOfRangeException. With three approved files, it waits, builds one task for
        /// all three, shows the installing message formatted with 3 and enqueues the task. With one
        /// file, that file's full path goes to Install. The list must hold at least one file, since
        /// First() throws on an empty sequence.
        /// </summary>
        private async Task ProcessDroppedFiles(IFileDropListAuthorizationResult result)
        {
            int DroppedFileCount;
            switch(result.State)
            {
                case FileDropListAuthorizationSummary.AllApproved:
                    DroppedFileCount = result.ApprovedIFiles.Count;
                    if(DroppedFileCount > 1)
                    {
                        // Waits 1.5 seconds before the task is built and the view switches to the
                        // installing message.
                        await Task.Delay(TimeSpan.FromSeconds(1.5));
                        var seqTask = _importTaskFactory.Create(result.ApprovedIFiles);
                        // The cast throws InvalidCastException if the factory's task does not
                        // implement the events interface. The field keeps the task so the handlers
                        // can later detach themselves from it.
                        this._droppedFilesinstaller = (ISequentialBackgroundTaskInstallLibrariesEvents)seqTask;
                        this._droppedFilesinstaller.InstalledFirstItem += InstalledFirstItem ;
                        this._droppedFilesinstaller.TaskCanceled      += InstallerCanceled ;
                        this._droppedFilesinstaller.TaskCompleted     += InstallerCompleted;
                        this._droppedFilesinstaller.TaskCancellationCommenced += InstallerCanceling;
                        SafeGuiInvoker.TryInvoke(() =>
                        {
                            this._installingLibsVm.MessageLine1  = 
                                string.Format( Resources.InstallingDroppedLibraries , DroppedFileCount );
                            this._installingLibsVm.MessageLine2  = Resources.SeeTasksOutputViewForMoreInfo;
                            this._installingLibsVm.IsError       = false ;
                            View = _installingLibsVm;
                        },true);
                        // Enqueued only after the progress view is in place, so the queue never
                        // starts a task the screen has not announced.
                        _backgroundTasks.Enqueue(seqTask);
                    }
                    else
                    {
                        await _inputView.BrowseCommand.Install( result.ApprovedIFiles.First().FullName);
                    }
                    break;
                    
                // Same flow as above, but the progress view is marked as an error. No installer
                // handlers are attached here, so completion or cancel of this task does not switch
                // View back.
                case FileDropListAuthorizationSummary.ApprovedAndRepudiated:
                    DroppedFileCount = result.ApprovedIFiles.Count;
                    if(DroppedFileCount > 1)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1.5));
                        var seqTask = _importTaskFactory.Create(result.ApprovedIFiles);
                        SafeGuiInvoker.TryInvoke(() =>
                        {
                            this._installingLibsVm.MessageLine1  = string.Format( Resources.InstallingDroppedLibraries , DroppedFileCount );
                            this._installingLibsVm.MessageLine2  = Resources.SeeTasksOutputViewForMoreInfo;
                            this._installingLibsVm.IsError       = true ;
                            View = _installingLibsVm;
                        },true);
                        _backgroundTasks.Enqueue(seqTask);
                    }
                    else
                    {
                        await _inputView.BrowseCommand.Install( result.ApprovedIFiles.First().FullName);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result));
            }
        }

      

        /// <summary>
        /// Shows the canceling message and blanks the second line but leaves the progress view's
        /// error flag as it was.
        /// </summary>
        private void InstallerCanceling(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                this._installingLibsVm.MessageLine1  = Resources.CancelingLibraryInstallation ;
                this._installingLibsVm.MessageLine2  = string.Empty;
                View = _installingLibsVm;
            },true);
        }
      
        /// <summary>
        /// Detaches all four handlers first, so this installer can no longer reach this instance,
        /// then sets the progress error flag when any item failed.
        /// </summary>
        private void InstallerCompleted(object sender, InstallLibrariesReportEventArgs e)
        {
            this._droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem ;
            this._droppedFilesinstaller.TaskCanceled       -= InstallerCanceled ;
            this._droppedFilesinstaller.TaskCompleted      -= InstallerCompleted;
            this._droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;
            if(e.InstalledItems.Any())
            {
                throw new InvalidOperationException();
            }

            this._installingLibsVm.IsError      = e.UnsuccessfulItems.Any() ;
            SafeGuiInvoker.TryInvoke( ()=>
                                      {
                                          // Resets the flag before assigning it, so the input view
                                          // always leaves here with IsError equal to whether any
                                          // item failed.
                                          this._inputView.IsError = false;
                                          if(!e.InstalledItems.Any())
                                          {
                                              this._inputView.IsError = e.UnsuccessfulItems.Any();
                                              View = _inputView ;
                                          }
                                      }
                                        ,true);

        }
        /// <summary>
        /// Detaches all handlers, then returns to the input view only when nothing was installed.
        /// For example, a cancel after zero installs with one failure shows the input view with
        /// IsError true. If anything was installed, View stays on the progress view.
        /// </summary>
        private void InstallerCanceled(object sender, InstallLibrariesReportEventArgs e)
        {
            this._droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem ;
            this._droppedFilesinstaller.TaskCanceled       -= InstallerCanceled ;
            this._droppedFilesinstaller.TaskCompleted      -= InstallerCompleted;
            this._droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;
  
            if( !e.InstalledItems.Any())
            {
                SafeGuiInvoker.TryInvoke(()=>
                {
                    this._inputView.IsError = false;
                    this._inputView.IsError = e.UnsuccessfulItems.Any() ;
                    View = _inputView ;
                }
                    ,true);
            }
        }
        /// <summary>
        /// Only detaches the handlers. After the first library lands, later completion or cancel of
        /// this task no longer changes View, and the progress view stays until something else
        /// replaces it.
        /// </summary>
        private void InstalledFirstItem(object sender, EventArgs e)
        {
            this._droppedFilesinstaller.InstalledFirstItem -= InstalledFirstItem ;
            this._droppedFilesinstaller.TaskCanceled       -= InstallerCanceled ;
            this._droppedFilesinstaller.TaskCompleted      -= InstallerCompleted;
            this._droppedFilesinstaller.TaskCancellationCommenced -= InstallerCanceling;
        }

        /// <summary>
        /// Returns to the input view when a single-file install is aborted, without touching its
        /// error flag.
        /// </summary>
        private void InstallAborted(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(()=>View = _inputView , true);
        }

        /// <summary>
        /// Shows the single-file installing message built from the browse command's selected file
        /// name, with the error flag cleared.
        /// </summary>
        private void Installing(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(()=>
                                      {
                                          this._installingLibsVm.MessageLine1 
                                              = string.Format(Resources.InstallingSingleLibraryMsg, _inputView.BrowseCommand.SelectedFileName);
                                          this._installingLibsVm.MessageLine2 = string.Empty;
                                          this._installingLibsVm.IsError      = false ;
                                          View = _installingLibsVm;
                                      }
                                        ,true);

        }

        /// <summary>
        /// Switches to the progress view with the creating message whenever the create command
        /// starts.
        /// </summary>
        private void NewCommand_Started(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() =>
            {
                _installingLibsVm.MessageLine1 = Resources.CreatingLibraryMsg;
                _installingLibsVm.MessageLine2 = string.Empty;
                _installingLibsVm.IsError = false;
                View = _installingLibsVm;
 
            },true);

        }

        /// <summary>
        /// Backing field for View; it holds either the input view or the progress view model.
        /// </summary>
        private Prism.Mvvm.BindableBase _view ;
        /// <summary>
        /// Bound by the UI to pick the child view. SetProperty raises PropertyChanged only when the
        /// value actually changes, and only this class can set it.
        /// </summary>
        public BindableBase View
        {
            get => _view;
            private set => SetProperty( ref _view, value );
        }

       
        /// <summary>
        /// Removes every view from thirteen named regions, then shows the input view. Callers rely
        /// on this to reset both the regions and View in one call.
        /// </summary>
        private void ClearRegions()
        {
            this._regionProvider.RemoveAll( "oem.preset.all");
            this._regionProvider.RemoveAll( "oem.preset.toolbar.region");
            this._regionProvider.RemoveAll( "oem.preset.channel.strip.region");
            this._regionProvider.RemoveAll( "oem.preset.eq.graph.region1");
            this._regionProvider.RemoveAll( "oem.preset.eq.graph.region2");
            this._regionProvider.RemoveAll( "oem.preset.modules");
            this._regionProvider.RemoveAll( "oem.preset.device.memory");
            this._regionProvider.RemoveAll( "oem.preset.repository.device.apply");
            this._regionProvider.RemoveAll( "oem.preset.repository.module.apply");
            this._regionProvider.RemoveAll( "oem.selected.item.properties.region.1");
            this._regionProvider.RemoveAll( "oem.selected.item.properties.region.2");
            this._regionProvider.RemoveAll( "oem.preset.repo.levels.top");
            this._regionProvider.RemoveAll( "oem.preset.repo.levels.bottom");
            
            this.View = _inputView ;
        }

        private readonly NoLibsInputViewModel _inputView ;
        private readonly IRegionViewRemovalProvider		  _regionProvider;
        private readonly IEventAggregator                 _eva;
        private readonly InstallingLibrarysInputViewModel _installingLibsVm;
        /// <summary>
        /// Not readonly. Each multi-file drop in the all-approved path overwrites it, and the
        /// handlers read the field rather than sender. So they always detach from the installer
        /// assigned most recently.
        /// </summary>
        private ISequentialBackgroundTaskInstallLibrariesEvents _droppedFilesinstaller ;
        private readonly ImportExternalFileIntoOemLibraryTaskFactory _importTaskFactory ;

        private readonly BackgroundTasksViewModel _backgroundTasks ;
    }
}
