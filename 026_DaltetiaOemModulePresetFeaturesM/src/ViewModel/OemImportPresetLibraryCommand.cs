/*
 * Imports a preset library file into the master repository when the user picks it in an open-file
 * dialog. Execute only shows the dialog, and Install runs as its callback. Install marks the
 * command busy and raises Installing. It runs the installer export on a background thread, then
 * acts on the result. On success it publishes MasterLibraryInstalledEvent. Every other handled
 * result except Canceled shows a message, and all non-success results raise InstallAborted. While
 * busy, CanExecute is false, and each change of IsBusy raises CanExecuteChanged so bound controls
 * re-query it.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.ModuleConfig;
using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared MEF part, so the busy flag and events are common to every importer.
    /// </summary>
    [Export(typeof(OemImportPresetLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OemImportPresetLibraryCommand : ICommand
    {
        readonly ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> _installerfactory;
        readonly OpenFileDialogFactoryProvider _openFileDialogFactory;
        readonly DialogProvider _dialogProvider;
        readonly IEventAggregator _eva;
        /// <summary>
        /// Backs IsBusy; CanExecute reads it directly.
        /// </summary>
        bool _isBusy;

        #region Constructors

        [ImportingConstructor]
        public OemImportPresetLibraryCommand(OpenFileDialogFactoryProvider openFileDialogFactory, IEventAggregator eventAggregator, ExportFactory<IInstallMasterDriveModulePresetLibraryProvider> masterInstallerFactory,
            DialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
            _eva = eventAggregator;
            _installerfactory = masterInstallerFactory;
            _openFileDialogFactory = openFileDialogFactory;
        }

        #endregion Constructors

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return !_isBusy;
        }

        public void Execute(object parameter)
        {
            // The dialog is keyed by this type's full name. Install is the callback that receives
            // the chosen path.
            var dialog = _openFileDialogFactory.Create(GetType().FullName, Resources.ImportPresetLibraryDialogTitle, Resources.BrowseForDbFilter, Install);
            dialog.Show();
        }

        public event EventHandler CanExecuteChanged;

        #endregion ICommand Members

        #region Install

        /// <summary>
        /// Raised from Install before the installer runs, after SelectedFileName is set, so
        /// handlers can read the chosen file.
        /// </summary>
        public event EventHandler Installing;
        /// <summary>
        /// Notification Event for controls who need to respond when the file preparation was aborted
        /// </summary>
        public event EventHandler InstallAborted;

        #region IsBusy

        public bool IsBusy
        {
            get { return _isBusy; }
            // Raises CanExecuteChanged on every assignment, even when the value does not change.
            private set
            {
                _isBusy = value;
                var cec = CanExecuteChanged;
                cec?.Invoke(this, new EventArgs());
            }
        }

        #endregion IsBusy

        public string SelectedFileName { get; private set; }

        /// <summary>
        /// Install can also be called directly with a path, skipping the dialog.
        /// </summary>
        public async Task Install(string fileName)
        {
            IsBusy = true;
            SelectedFileName = fileName;
            // Handlers run synchronously on the caller's thread before any work is moved to the
            // background.
            MulticastEventer.CallAllAndCatch(Installing, this);
            var file = new FileInfo(fileName);
            // The token is handed to the installer. This method never cancels it, so a Canceled
            // result can only come from the installer itself.
            var tokenSource = new CancellationTokenSource();
            using (tokenSource)
            {
                // The installer export stays alive until the result, including any awaited message
                // dialog, has been handled.
                using (var installerLtc = _installerfactory.CreateExport())
                {
                    // Only the installer's Execute runs on the thread pool. The code after the
                    // await, including the dialogs and events, continues in the captured context.
                    var installResult = await Task.Run(() => installerLtc.Value.Execute(fileName, tokenSource.Token));
                    // Busy is cleared before any message is shown, so the command can be used
                    // again while a result dialog is open.
                    IsBusy = false;

                    switch (installResult.Result)
                    {
                        case InstallLibraryResult.Installed:
                            {
                                //send message
                                _eva.GetEvent<MasterLibraryInstalledEvent>().Publish(installResult.Provider);
                            }
                            break;

                        case InstallLibraryResult.Failed:
                            {
                                //show error message
                                var title = Resources.LibraryInstallationFailedDialogTitle;
                                var msg = Resources.LibraryInstallationFailedDialogMsg;
                                await _dialogProvider.ShowMessageAsync(title, msg);
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        case InstallLibraryResult.Denied:
                            {
                                var title = Resources.LibraryInstallationDeniedDialogTitle;
                                var msg = FormatDeniedMessage(installResult);
                                await _dialogProvider.ShowMessageAsync(title, msg);
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        case InstallLibraryResult.NotSupported:
                            {
                                var title = Resources.LibraryFormatNotRecognizedDialogTitle;
                                var msg = Resources.LibraryFormatNotRecognizedDialogMsg;
                                await _dialogProvider.ShowMessageAsync(title, msg);
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        case InstallLibraryResult.FileNotFound:
                            {
                                var title = Resources.LibraryNotFoundDialogTitle;
                                var msg = Resources.LibraryNotFoundTitleDialogMsg;
                                await _dialogProvider.ShowMessageAsync(title, msg);
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        // A lock by another process gets its own message rather than the generic
                        // failure message.
                        case InstallLibraryResult.InUseByAnotherProcess:
                            {
                                var title = Resources.LibraryAlreadyInUseDialogTitle;
                                var msg = Resources.LibraryAlreadyInUseDialogMsg;
                                await _dialogProvider.ShowMessageAsync(title, msg);
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        case InstallLibraryResult.UnauthorizedFileAccess:
                            {
                                // Reads the file's attributes when this case runs.
                                var isReadOnly = file.Attributes.HasFlag(FileAttributes.ReadOnly);
                                var title = Resources.LibraryUnauthourizedAccessDialogTitle;
                                var msg = Resources.LibraryUnauthourizedAccessDialogMsg;
                                var response =
                                    await
                                        _dialogProvider.ShowMessageAsync(title, msg, 
                                                                         MessageDialogStyle.AffirmativeAndNegative, 
                                                                         new MetroDialogSettings { NegativeButtonText = "Goto file" });
                                // Only the negative answer opens the location; the affirmative
                                // answer just closes the dialog.
                                if (response == MessageDialogResult.Negative)
                                {
                                    var gt = new GotoFileLocationCommand();
                                    gt.Execute(fileName);
                                }
                                MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            }
                            break;

                        // A cancelled install raises InstallAborted without showing any message.
                        case InstallLibraryResult.Canceled:
                            MulticastEventer.CallAllAndCatch(InstallAborted, this);
                            break;

                        // Any result not listed above throws NotImplementedException out of
                        // Install, after busy has already been cleared.
                        default:
                            throw new NotImplementedException();
                    }
                }
            }
            // Clears busy a second time, which raises CanExecuteChanged again.
            IsBusy = false;
        }

        /// <summary>
        /// Builds the body text for a Denied result.
        /// </summary>
        static string FormatDeniedMessage(IInstallMasterLibraryResult result)
        {
            switch (result.DeniedReason)
            {
                // The account mismatch message is formatted with the library's account id first
                // and the expected account id second.
                case InstallDeniedReason.OemAccountMismatch:
                    return string.Format(Resources.LibraryInstallationOemMismatchDialogMsg, result.LibraryAccountId, result.ExpectedAccountId);
                // Every other denial reason gets the generic denied message.
                default:
                    return Resources.LibraryInstallationDeniedDialogMsg;
            }
        }

        #endregion Install
    }
}
