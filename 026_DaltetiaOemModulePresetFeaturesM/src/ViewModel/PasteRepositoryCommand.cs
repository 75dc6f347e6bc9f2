/*
 * Pastes clipboard content into the folder held in Target. Execute reads a serialized object from
 * the clipboard and dispatches on its type. A PresetCopySource is copied into the folder inside a
 * batch on the target root. A FolderCopySource is copied through a folder-copy export. A
 * LibraryCopySource is copied into a temporary file, adjusted and installed as a new master
 * library. Setting Target subscribes to the target library's ready events so CanExecute follows
 * that library's state. The busy flag keeps the command disabled while a paste runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Daltetia.Branding;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.Providers;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.ModuleConfig;
using Daltetia.Session;
using Prism.Events;
using IConvertUser2MasterPresetRepoProvider = Daltetia.ModuleConfig.Providers.IConvertUser2MasterPresetRepoProvider;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared MEF part, so Target and the busy state are shared by all users of this command.
    /// </summary>
    [Export(typeof(PasteRepositoryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class PasteRepositoryCommand : ICommand
    {
        private Folder _target;
        private bool _isBusy;
        /// <summary>
        /// Library connection of the current Target's root. It is kept only so its Ready/NotReady
        /// handlers can be detached when the target moves to another library.
        /// </summary>
        private IDriveModulePresetLibraryConnection _presetLibConnection;
        private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;
        private readonly ExportFactory<IConvertUser2MasterPresetRepoProvider> _convertUser2MasterFactory;
        private readonly ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> _installMasterFactory;
        private readonly ExportFactory<IPresetLibraryAttributesProvider> _libraryAttributesFactory;
        private readonly ITemporaryFilesProvider _tempFileProvider;
        readonly IDiscoveredPresetLibraries _presetLibraries;
        private readonly IEventAggregator _eventAggregator;
        private readonly DialogProvider _dialogProvider;
        /// <summary>
        /// False when Target is null or a device folder; recomputed on every Target assignment.
        /// </summary>
        private bool _canExecute = true;

        [ImportingConstructor]
        public PasteRepositoryCommand(ExportFactory<IConvertUser2MasterPresetRepoProvider> convertUser2MasterPresetRepoFactory,
                                      ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> installMasterFactory,
                                      ExportFactory<IPresetLibraryAttributesProvider> libraryAttributeFactory,
                                      ExportFactory<CopyDbFolder2FolderLevelProvider> copyDbFolder2FolderProvider,
                                      ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderProvider,
                                      ITemporaryFilesProvider tempFileProvider,
                                      IOemBrandingInfoProvider oemBrandingProvider,
                                      IDiscoveredPresetLibraries presetLibraries,
                                      IEventAggregator eventAggregator,
                                      DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
            _copyPresetToFolderFactory = copyPresetToFolderProvider;
            _copyDbFolder2FolderFactory = copyDbFolder2FolderProvider;
            _presetLibraries = presetLibraries;
            _eventAggregator = eventAggregator;
            _convertUser2MasterFactory = convertUser2MasterPresetRepoFactory;
            _tempFileProvider = tempFileProvider;
            _installMasterFactory = installMasterFactory;
            _libraryAttributesFactory = libraryAttributeFactory;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        ///     Can execute is true when:
        ///     - Is not busy
        ///     - It has a target folder that is not a device folder and its library is ready
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // All four must hold. _canExecute is what disables the command when Target is null
            // or a device folder.
            return _canExecute && !_isBusy && _presetLibConnection != null && 
                _presetLibConnection.IsReady;
        }

        /// <summary>
        /// Set Target before executing. Every paste path reads it.
        /// </summary>
        public Folder Target
        {
            get { return _target; }
            set
            {
                _target = value;

                // Detaches from the old library only when the new target's root provider is a
                // different object, or there is no new target. Re-selecting a folder in the same
                // library keeps the existing subscription.
                if (_presetLibConnection != null &&
                    !ReferenceEquals(_presetLibConnection, _target?.Root.Provider))
                {
                    _presetLibConnection.Ready -= LibraryReadyChanged;
                    _presetLibConnection.NotReady -= LibraryReadyChanged;
                    _presetLibConnection = null;
                }

                // Because the previous block cleared a different connection, this attaches only
                // when the connection is new. Each library ends up with one pair of handlers.
                // Example: moving from folder A to folder B in the same library skips both blocks,
                // and moving to another library runs both.
                if (_target != null &&
                    !ReferenceEquals(_presetLibConnection, _target.Root.Provider))
                {
                    _presetLibConnection = _target.Root.Provider;
                    _presetLibConnection.Ready += LibraryReadyChanged;
                    _presetLibConnection.NotReady += LibraryReadyChanged;
                }

                _canExecute = _target != null && !_target.IsDeviceFolder;

                var cec = CanExecuteChanged;
                // Raised on every assignment, even when the target does not change.
                cec?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Ready/NotReady may come from another thread, so CanExecuteChanged is raised through
        /// SafeGuiInvoker.
        /// </summary>
        private void LibraryReadyChanged(object sender, EventArgs e)
        {
            SafeGuiInvoker.TryInvoke(() => MulticastEventer.CallAllAndCatch(CanExecuteChanged, this), true);
        }

        #region IsBusy

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Raises CanExecuteChanged only on a real change.
                if (_isBusy == value) return;

                _isBusy = value;
                var cec = CanExecuteChanged;
                cec?.Invoke(this, new EventArgs());
            }
        }

        #endregion IsBusy

        /// <summary>
        /// Async void, as ICommand requires. Any exception must be caught here, because nothing
        /// awaits this method.
        /// </summary>
        public async void Execute(object parameter)
        {
            // Busy makes CanExecute false, so bound controls cannot start a second paste while
            // this one runs.
            IsBusy = true;
            try
            {
                if (Target != null)
                {
                    // If the clipboard holds none of the three copy-source types, or TryFetch
                    // fails, the method does nothing and just clears busy.
                    var serializer = new FetchBinaryDataFromClipboardProvider();
                    object deserializedObj;
                    if (serializer.TryFetch(out deserializedObj))
                    {
                        var presetCopySource = deserializedObj as PresetCopySource;
                        if (presetCopySource != null)
                        {
                            await Task.Run(() =>
                            {
                                // Target and its root are read inside the background task at run
                                // time, not when the paste was started.
                                var root = Target?.Root;
                                // The batch is closed in the finally block, so the root is not
                                // left in batch mode when PastePreset throws.
                                root?.BeginBatch();
                                try
                                {
                                    // Execute always passes -1 as the slot number.
                                    PastePreset(presetCopySource, -1);
                                }
                                finally
                                {
                                    root?.EndBatch();
                                }
                            });
                        }
                        else
                        {
                            var folderCopySource = deserializedObj as FolderCopySource;
                            if (folderCopySource != null)
                            {
                                //folder, only database maintenance
                                await Task.Run(() => PasteFolder(folderCopySource));
                            }
                            else
                            {
                                var libraryCopySource = deserializedObj as LibraryCopySource;
                                if (libraryCopySource != null)
                                {
                                    //library in user or master repository passed.
                                    await PasteLibrary(libraryCopySource);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //default conversion, typically a library possibly corrupted
                _eventAggregator.GetEvent<InsertExceptionEvent>()
                                .Publish(new LogExceptionInfo { Exception = e, Details = "Paste operation", Title = e.Message });
                // The same generic message is shown for any exception after the exception is
                // published for logging, including the NullReferenceException thrown when a
                // library source is not found.
                await _dialogProvider.ShowMessageAsync(Resources.UnableToCreateLib, Resources.TryAgainSoon);
            }
            finally
            {
                // Runs after every path, including the error dialog, so the command is re-enabled
                // only once that dialog is dismissed.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Looks up the source library by its file path. If that library is not discovered, or the
        /// preset id no longer loads, it returns silently.
        /// </summary>
        public void PastePreset(PresetCopySource presetCopySource, int slotNumber)
        {
            var library = _presetLibraries.FindByFileName(presetCopySource.Location);
            if (library == null) return;
            using (var paste = _copyPresetToFolderFactory.CreateExport())
            {
                var p = paste.Value.LoadPreset(presetCopySource.Id, library);
                if (p != null)
                {
                    // The paste goes ahead only when the target's root provider can be amended;
                    // otherwise nothing is written.
                    var amendLib = Target.Root.Provider as IDriveModulePresetLibraryAmendable;
                    if (amendLib != null)
                    {
                        // The preset's output channel count comes from the loaded preset. The
                        // source library is passed cast as IDriveModulePresetLibraryAmendable,
                        // which is null if it does not implement that interface.
                        paste.Value.Apply(presetCopySource.Name, p.Id, p.OutputChannels.Count,
                            library as IDriveModulePresetLibraryAmendable, Target, slotNumber);
                    }
                }
            }
        }

        private void PasteFolder(FolderCopySource folderCopySource)
        {
            // The folder-copy export is disposed right after Apply; all copying is done inside
            // Apply.
            using (var copyFolder = _copyDbFolder2FolderFactory.CreateExport())
            {
                copyFolder.Value.Apply(folderCopySource, Target);
            }
        }

        /// <summary>
        /// Creates a new master library from a copied user or OEM master library. The source is
        /// never changed: it is copied to a temporary working file, the copy is adjusted, and then
        /// the copy is installed.
        /// </summary>
        private async Task PasteLibrary(LibraryCopySource toCopy)
        {
            // Each handled case disposes this source through its own using block. Any other source
            // value falls through to the default branch, which disposes it directly.
            var tokenSource = new CancellationTokenSource();
            switch (toCopy.Source)
            {
                // A user library is looked up among the discovered user libraries by file path,
                // ignoring case. If none matches, src is null and the CopyTo call inside the task
                // throws.
                case LibrarySource.User:
                    {
                        //path of user library given
                        var src = _presetLibraries.UserLibraries.OfType<IDriveModulePresetLibraryConnection>()
                                                  .FirstOrDefault(
                                                      i =>
                                                      string.Equals(i.FilePath, toCopy.Location,
                                                                    StringComparison.InvariantCultureIgnoreCase));
                        //copy the source libraray to a temporary
                        using (tokenSource)
                        using (var workingFile = _tempFileProvider.Create())
                        using (var converter = _convertUser2MasterFactory.CreateExport())
                        using (var installer = _installMasterFactory.CreateExport())
                        using (var attributes = _libraryAttributesFactory.CreateExport())
                        {
                            // The order matters. The copy is converted to master form first, then
                            // it gets its own library id, creation date and name, and only then is
                            // it installed.
                            var res = await Task.Run(() =>
                            {
                                // ReSharper disable once PossibleNullReferenceException - pointing to existing user library
                                src.CopyTo(workingFile.FullName);
                                //convert the library to a master library and save
                                ((IConvertPresetRepoProvider)converter.Value).Convert(workingFile.FullName);
                                //correct the attributes
                                attributes.Value.Apply(workingFile.FullName,
                                                       PresetLibraryAttributeAmendments.AssignNewLibraryId |
                                                       PresetLibraryAttributeAmendments.CreatedOn |
                                                       PresetLibraryAttributeAmendments.Rename);
                                //install the library, already in master form
                                return installer.Value.Execute(workingFile.FullName, tokenSource.Token);
                            });
                            // Only Installed publishes MasterLibraryCreatedEvent. Every other
                            // result, including Canceled, shows the generic try-again message.
                            switch (res.Result)
                            {
                                case InstallLibraryResult.Installed:
                                    {
                                        _eventAggregator.GetEvent<MasterLibraryCreatedEvent>().Publish(res.Provider);
                                    }
                                    break;

                                default:
                                    {
                                        //at any moment, there could be other import/move/copy
                                        //operations being done, and using/locking the file.

                                        //default conversion, typically a library possibly corrupted or an other process is using the file
                                         await _dialogProvider.ShowMessageAsync(Resources.UnableToCreateLib, Resources.TryAgainSoon);
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                // An OEM master library is already in master form, so unlike the user branch it
                // skips conversion and only gets new attributes before installing.
                case LibrarySource.Oem:
                    {
                        //path of master library given
                        var masterSource =
                            _presetLibraries.MasterLibraries.OfType<IDriveModulePresetLibraryConnection>()
                                            .FirstOrDefault(
                                                i =>
                                                string.Equals(i.FilePath, toCopy.Location,
                                                              StringComparison.InvariantCultureIgnoreCase));
                        //copy the source libraray to a temporary
                        using (tokenSource)
                        using (var workingFile = _tempFileProvider.Create())
                        using (var attributes = _libraryAttributesFactory.CreateExport())
                        using (var installer = _installMasterFactory.CreateExport())
                        {
                            //import master into master repo. master may have oem name (not copyright)
                            //will copy the attributes, already in master format

                            var res = await Task.Run(() =>
                            {
                                // ReSharper disable once PossibleNullReferenceException - pointing to existing master library
                                masterSource.CopyTo(workingFile.FullName);
                                //correct the attributes
                                attributes.Value.Apply(workingFile.FullName,
                                                       PresetLibraryAttributeAmendments.AssignNewLibraryId |
                                                       PresetLibraryAttributeAmendments.CreatedOn |
                                                       PresetLibraryAttributeAmendments.Rename);
                                //install the library, already in master form
                                return installer.Value.Execute(workingFile.FullName, tokenSource.Token);
                            });
                            // Results are handled exactly as in the user branch.
                            switch (res.Result)
                            {
                                case InstallLibraryResult.Installed:
                                    {
                                        _eventAggregator.GetEvent<MasterLibraryCreatedEvent>().Publish(res.Provider);
                                    }
                                    break;

                                default:
                                    {
                                        //at any moment, there could be other import/move/copy
                                        //operations being done, and using/locking the file.

                                        //default conversion, typically a library possibly corrupted or an other process is using the file
                                         await _dialogProvider.ShowMessageAsync(Resources.UnableToCreateLib, Resources.TryAgainSoon);
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                default:
                    // No using block took ownership of the token source for an unknown source, so
                    // it is disposed here.
                    tokenSource.Dispose();
                    break;
            }
        }
    }
}
