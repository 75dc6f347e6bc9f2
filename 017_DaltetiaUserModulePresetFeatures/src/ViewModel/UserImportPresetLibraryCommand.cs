/*
 * Imports a user preset library from a file chosen in an open-file dialog. Execute only opens the
 * dialog, whose callback is Install. Install sets IsBusy, which makes CanExecute false, records
 * the file name and raises Installing. It then runs the installer on the thread pool and clears
 * IsBusy. On success it publishes events to show the library views and to announce the installed
 * provider. Every other known result except Canceled shows a message. Every known result other
 * than Installed raises InstallAborted. An unrecognised result throws NotImplementedException.
 */
using MahApps.Metro.Controls.Dialogs;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Commands;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Events;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Events;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(ViewModel.UserImportPresetLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UserImportPresetLibraryCommand : ICommand
    {
        private readonly ExportFactory<IInstallUserDriveModulePresetLibraryProvider> _installerfactory;
        private readonly IDiscoveredPresetLibraries _presetLibraries;
        private readonly OpenFileDialogFactoryProvider _openFileDialogFactory;
        private readonly DialogProvider _dialogProvider;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// The field is written only through IsBusy, so each change also raises CanExecuteChanged.
        /// </summary>
        private bool _isBusy = false;

        [ImportingConstructor]
        public UserImportPresetLibraryCommand(
            ExportFactory<IInstallUserDriveModulePresetLibraryProvider> installerFactory,
            OpenFileDialogFactoryProvider openFileDialogFactory, 
            DialogProvider dialogProvider,
            IEventAggregator eventAggregator,
            IDiscoveredPresetLibraries presetLibraries,
            ExportFactory<GotoFileLocationCommand> gotoFileFactory
            )
        {
            this._installerfactory = installerFactory;
            this._dialogProvider = dialogProvider;
            this._eva = eventAggregator;
            this._presetLibraries = presetLibraries;
            this._openFileDialogFactory = openFileDialogFactory;
        }

        public bool CanExecute(object parameter)
        {
            return !this._isBusy;
        }

        public void Execute(object parameter)
        {
            // The dialog is keyed by this type's full name, and Install receives the chosen file
            // name.
            var dlg = _openFileDialogFactory.Create(
                this.GetType().FullName,
                Properties.Resources.SelectForPresetDbTitle,
                Properties.Resources.BrowseForDbFilter,
                Install);

            dlg.Show();
        }

        public bool IsBusy
        {
            get => this._isBusy;
            private set
            {
                this._isBusy = value;
                // Every set, including one that leaves the value unchanged, raises
                // CanExecuteChanged through SafeGuiInvoker.TryInvoke with error logging on.
                SafeGuiInvoker.TryInvoke(new Action(() => { this.CanExecuteChanged?.Invoke(this, new EventArgs()); }), logError: true);
            }
        }

        public event EventHandler Installing;

        public event EventHandler InstallAborted;

        /// <summary>
        /// It is set before Installing is raised, so handlers of that event can read the chosen
        /// file.
        /// </summary>
        public string SelectedFileName { get; private set; }

        public async Task Install(string fileName)
        {
            this.IsBusy = true;
            this.SelectedFileName = fileName;
            MulticastEventer.CallAllAndCatch(this.Installing, this);

            // The FileInfo is only read in the UnauthorizedFileAccess branch below.
            FileInfo fileInfo = new FileInfo(fileName);
            using CancellationTokenSource tokenSource = new CancellationTokenSource();
            using (ExportLifetimeContext<IInstallUserDriveModulePresetLibraryProvider> installerLtc = this._installerfactory.CreateExport())
            {
                // The installer runs on a thread-pool task; the installer export is disposed when
                // the using block ends, including when the default branch throws.
                var installResult = await Task.Run(() => installerLtc.Value.Execute(fileName, tokenSource.Token));
                // IsBusy is cleared before any result dialog, so CanExecute turns true again while
                // a message is still showing.
                this.IsBusy = false;
                switch (installResult.Result)
                {
                    case InstallLibraryResult.Installed:
                        
                        // The views event is published before UserLibraryInstalledEvent, which
                        // carries the installed provider.
                        this._eva.GetEvent<ShowLibrariesViewsEvent>().Publish();
                        this._eva.GetEvent<UserLibraryInstalledEvent>().Publish(installResult.Provider);

                        break;
                    case InstallLibraryResult.Failed:

                        await this._dialogProvider.ShowMessageAsync(Properties.Resources.LibraryInstallationFailedDialogTitle, Properties.Resources.LibraryInstallationFailedDialogMsg);
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);
                        
                        break;
                    case InstallLibraryResult.Denied:
                        await this._dialogProvider.ShowMessageAsync(Properties.Resources.LibraryInstallationDeniedDialogTitle, Properties.Resources.LibraryInstallationDeniedDialogMsg);
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);

                        break;
                    case InstallLibraryResult.NotSupported:
                        await this._dialogProvider.ShowMessageAsync(Properties.Resources.LibraryFormatNotRecognizedDialogTitle, Properties.Resources.LibraryFormatNotRecognizedDialogMsg);
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);

                        break;
                    case InstallLibraryResult.FileNotFound:
                        await this._dialogProvider.ShowMessageAsync(Properties.Resources.LibraryNotFoundDialogTitle, Properties.Resources.LibraryNotFoundTitleDialogMsg);
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);

                        break;
                    case InstallLibraryResult.InUseByAnotherProcess:
                        await this._dialogProvider.ShowMessageAsync(Properties.Resources.LibraryAlreadyInUseDialogTitle, Properties.Resources.LibraryAlreadyInUseDialogMsg);
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);

                        break;
                    case InstallLibraryResult.UnauthorizedFileAccess:
                        bool isReadOnly = fileInfo.Attributes.HasFlag(FileAttributes.ReadOnly);
                        // The negative button is relabelled "Goto file"; choosing it opens the
                        // file's location through a new GotoFileLocationCommand, while the
                        // affirmative button just closes the dialog.
                        var response = await this._dialogProvider.ShowMessageAsync(
                            Properties.Resources.LibraryUnauthourizedAccessDialogTitle,
                            Properties.Resources.LibraryUnauthourizedAccessDialogMsg,
                            MessageDialogStyle.AffirmativeAndNegative,
                            new MahApps.Metro.Controls.Dialogs.MetroDialogSettings() { NegativeButtonText = "Goto file" }
                            );

                        if (response == MessageDialogResult.Negative)
                        {
                            GotoFileLocationCommand gt = new GotoFileLocationCommand();
                            gt.Execute(fileName);
                        }

                        // InstallAborted is raised whichever button the user chose.
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);

                        break;
                    // Cancellation shows no dialog, only InstallAborted.
                    case InstallLibraryResult.Canceled:
                        MulticastEventer.CallAllAndCatch(this.InstallAborted, this);
                        break;
                    default:
                        // This is reached only for a result value not listed above, and it is
                        // thrown after IsBusy has been cleared.
                        throw new NotImplementedException();
                }
            }
        }

        #region ICommand
        public event EventHandler CanExecuteChanged;
        #endregion
    }
}
