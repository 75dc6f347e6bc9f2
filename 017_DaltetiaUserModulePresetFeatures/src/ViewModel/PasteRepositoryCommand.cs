/*
 * Pastes whatever the copy commands put on the clipboard into the target folder, or as a new user
 * library. Execute fetches the clipboard object and branches on its type. A preset is copied into
 * the folder inside a batch on the target root, a folder is copied into the target folder, and a
 * library is installed as a new user library. The heavy work in each branch runs on a worker
 * thread. IsBusy, together with whether Target is a non-device folder, decides CanExecute. Any
 * exception is published as an InsertExceptionEvent and reported in a dialog.
 */
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.Security;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Properties;
using Daltetia.UserModulePreset.Features.Module.Providers;
using Daltetia.UserModulePreset.Features.Module.Resources;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PasteRepositoryCommand : ICommand
    {
        private Folder _target;
        private bool _isBusy;

        private readonly IEventAggregator _eventAggregator;
        private readonly IDiscoveredPresetLibraries _presetLibraries;
        private readonly ITemporaryFilesProvider _tempFilesProvider;
        private readonly DialogProvider _dialogProvider;
        private readonly ExportFactory<IInstallUserDriveModulePresetLibraryProvider> _userLibInstallerFactory;
        private readonly ExportFactory<IPresetLibraryAttributesProvider> _attributesFactory;
        private readonly ExportFactory<CopyPresetToFolderDropProvider> _copyPresetToFolderFactory;
        private readonly ExportFactory<CopyDbFolder2FolderLevelProvider> _copyDbFolder2FolderFactory;
        /// <summary>
        /// Recomputed only in the Target setter. It starts true, so until a Target is assigned
        /// CanExecute depends on IsBusy alone.
        /// </summary>
        private Boolean _canExecute = true;

        [ImportingConstructor]
        public PasteRepositoryCommand(ExportFactory<IInstallUserDriveModulePresetLibraryProvider> userLibInstallerFactory, ExportFactory<IPresetLibraryAttributesProvider> attributesFactory, ExportFactory<CopyPresetToFolderDropProvider> copyPresetToFolderFactory, ExportFactory<CopyDbFolder2FolderLevelProvider> copyDbFolder2FolderFactory, ITemporaryFilesProvider tempFilesProvider, IDiscoveredPresetLibraries presetLibraries, IEventAggregator eventAggregator, DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
            _presetLibraries = presetLibraries;
            _copyDbFolder2FolderFactory = copyDbFolder2FolderFactory;
            _copyPresetToFolderFactory = copyPresetToFolderFactory;
            _userLibInstallerFactory = userLibInstallerFactory;
            _attributesFactory = attributesFactory;
            _tempFilesProvider = tempFilesProvider;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute && (_isBusy == false);
        }

        public Folder Target
        {
            get { return _target; }
            set
            {
                _target = value;
                // For example, assigning null or a device folder disables pasting, while an
                // ordinary folder enables it unless a paste is running.
                _canExecute = (_target != null && _target.IsDeviceFolder == false);
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Every assignment raises CanExecuteChanged, even when the value is the same.
                _isBusy = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async void Execute(object parameter)
        {
            // IsBusy is set before the Target check so that the finally block clears it on every
            // path, including the early returns.
            IsBusy = true;
            try
            {
                if (Target == null) { return; }
                var clippy = new FetchBinaryDataFromClipboardProvider();
                // If the clipboard holds nothing the fetch provider can read, the paste ends
                // silently.
                if (!clippy.TryFetch(out var deserializedObj)) { return; }

                if (deserializedObj is PresetCopySource presetCopySource)
                {
                    // Target.Root is read on the worker thread. EndBatch sits in a finally block
                    // so that a failing preset paste still closes the batch it opened.
                    await Task.Run(() =>
                    {
                        var root  =Target?.Root;
                        root?.BeginBatch();
                        try
                        {
                            // The slot number -1 is passed unchanged through Paste to Apply.
                            Paste(presetCopySource, -1);
                        }
                        finally
                        {
                            root?.EndBatch();
                        }
                    });
                    return;
                }
                if (deserializedObj is FolderCopySource folderCopySource)
                {
                    // A folder paste runs with no batch around it, and all of its work happens
                    // inside the folder-copy provider.
                    await  Task.Run(()=>Paste(folderCopySource));
                    return;
                }
                // This branch is awaited on the calling context. Only the copy and install step
                // moves to a worker thread, so the event and dialogs that follow run here.
                if (deserializedObj is LibraryCopySource libraryCopySource) { await Paste(libraryCopySource); }
            }
            catch (Exception ex)
            {
                // The exception is logged through the event aggregator before the generic failure
                // dialog is awaited. The finally block then clears IsBusy.
                _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo() { Exception = ex, Details = SourceCodeResources.PasteOpLogMsg, Title = ex.Message });
                await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Looks up the source library by the path stored at copy time, then loads the preset by
        /// id. A preset that isn't found ends the paste with no change. Target must be set, and
        /// nothing is applied unless the target root's provider can be amended.
        /// </summary>
        public void Paste(PresetCopySource presetCopySource, int slotNumber)
        {
            var sourceLib = _presetLibraries.FindByFileName(presetCopySource.Location);
            using (var copyPresetToFolderLtc = _copyPresetToFolderFactory.CreateExport())
            {
                var srcPreset = copyPresetToFolderLtc.Value.LoadPreset(presetCopySource.Id, sourceLib);
                if (srcPreset == null) { return; }
                if (Target.Root.Provider is IDriveModulePresetLibraryAmendable targetProvider)
                {
                    // The source library is passed through an 'as' cast, so a library that doesn't
                    // implement the amendable interface arrives as null.
                    copyPresetToFolderLtc.Value.Apply(presetCopySource.Name, srcPreset.Id, srcPreset.OutputChannels.Count, sourceLib as IDriveModulePresetLibraryAmendable, Target, slotNumber);
                }
            }
        }

        private void Paste(FolderCopySource folderCopySource)
        {
            using (var folderCopierTxLtc = _copyDbFolder2FolderFactory.CreateExport())
            {
                folderCopierTxLtc.Value.Apply(folderCopySource, Target);
            }
        }

        private async Task Paste(LibraryCopySource libraryCopySource)
        {
            switch (libraryCopySource.Source)
            {
                case LibrarySource.User:
                    // Paths are compared ignoring case, so "C:\Libs\A.lib" matches
                    // "c:\libs\a.lib". If no user library matches, the paste returns silently.
                    var sourceLibProvider = _presetLibraries.UserLibraries.OfType<IDriveModulePresetLibraryConnection>().FirstOrDefault(i => string.Equals(i.FilePath, libraryCopySource.Location, StringComparison.InvariantCultureIgnoreCase));
                    if (sourceLibProvider == null) { return; }

                    var tokenSource = new CancellationTokenSource();
                    using (tokenSource)
                    using (var ltc = _userLibInstallerFactory.CreateExport())
                    using (var idLtc = _attributesFactory.CreateExport())
                    {
                        // The temporary file is disposed when this block ends, after the install
                        // has finished with it.
                        using (var temp = _tempFilesProvider.Create())
                        {
                            // The steps must stay in this order: the copy has to exist before its
                            // attributes are changed, and the install must see the changed file.
                            var installResult = await Task.Run(() =>
                            {
                                // Copy to a temp file on a worker thread.
                                sourceLibProvider.CopyTo(temp.FullName);

                                // The copy gets its own library id, creation date and name.
                                idLtc.Value.Apply(temp.FullName, PresetLibraryAttributeAmendments.AssignNewLibraryId | PresetLibraryAttributeAmendments.CreatedOn | PresetLibraryAttributeAmendments.Rename);

                                return ltc.Value.Execute(temp.FullName, tokenSource.Token);
                            });

                            var result = installResult.Result;

                            // Only Installed publishes the new library. Every other result shows
                            // the same generic failure dialog.
                            switch (result)
                            {
                                case InstallLibraryResult.Installed:
                                    _eventAggregator.GetEvent<UserLibraryCreatedEvent>().Publish(installResult.Provider);
                                    break;
                                default:
                                    await _dialogProvider.ShowMessageAsync(Properties.Resources.UnableToCreateLib, Properties.Resources.TryAgainSoon);
                                    break;
                            }
                        }
                    }

                    break;
                // OEM libraries are never pasted. Power users and other users only get different
                // explanatory messages, and any other source value falls through with no action.
                case LibrarySource.Oem:
                    if (CurrentUserSecuityPrincipal.IsPowerUser)
                    {
                        var result = await _dialogProvider.ShowMessageAsync(Properties.Resources.OperationNotAllowedDialogTitle, Properties.Resources.OemLibrariesCanOnlyBePublishedToForExternalEndUserDialogMsg);
                    }
                    else
                    {
                        var result = await _dialogProvider.ShowMessageAsync(Properties.Resources.OperationNotAllowedDialogTitle, Properties.Resources.InsufficientsToCompleteCurrentActionDialogMsg);
                    }

                    break;
            }
        }
    }
}
