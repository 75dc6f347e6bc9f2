/*
 * Exports a user preset library to a file chosen in a save dialog. Execute proposes a file name
 * based on the inherited DefaultFileName that does not clash with the .lpr files in the dialog's
 * currently selected folder. It then opens the save dialog, whose callback passes the library and
 * the chosen path to the inherited Export.
 */
using System.IO;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using System.Linq;
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Security;
using Daltetia.ModulePreset.Infrastructure.Commands;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    [Export(typeof(ViewModel.UserExportPresetLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class UserExportPresetLibraryCommand : ExportPresetLibraryCommand
    {
        private readonly ExportFactory<FileNamingStrategyProvider> _filenamingFactory;

        private readonly SaveFileDialogFactoryProvider _saveFileDialogProvider;

        /// <summary>
        /// The same key is used to read the dialog setup and to create the dialog, so the proposed
        /// name is checked against the folder that dialog starts in.
        /// </summary>
        private const string DialogName = @"export.user.preset.library";

        [ImportingConstructor]
        internal UserExportPresetLibraryCommand(
            SaveFileDialogFactoryProvider saveFileDialogProvider,
            ExportFactory<IExportPresetLibraryFolderTask> exportPresetLibFolderFactory,
            ExportFactory<IExportPresetLibraryTask> exportPresetLibFactory,
            ExportFactory<FileNamingStrategyProvider> filenamingFactory,
            Host.Infrastructure.ViewModel.BackgroundTasksViewModel tasks,
            IEventAggregator eva)
            : base(exportPresetLibFolderFactory, exportPresetLibFactory, tasks, eva)
        {
            this._filenamingFactory = filenamingFactory;
            this._saveFileDialogProvider = saveFileDialogProvider;
        }

        public override void Execute(object parameter)
        {
            // The parameter must be an IUserDriveModulePresetLibraryProvider, and it must also be
            // an IDriveModulePresetLibraryConnection when the export callback runs, or a cast
            // throws.
            IUserDriveModulePresetLibraryProvider lib = (IUserDriveModulePresetLibraryProvider)parameter;

            string proposedName;
            using (ExportLifetimeContext<FileNamingStrategyProvider> nameProvider = this._filenamingFactory.CreateExport())
            {
                ISaveFileDialogSetup fileDialogSetup = this._saveFileDialogProvider.FetchDialogSetup(DialogName);
                string fileName = this.DefaultFileName;
                // Only .lpr files directly in the selected folder are passed as names to avoid;
                // subfolders are not searched.
                proposedName = nameProvider.Value.NextName(fileDialogSetup.SelectedFolder.EnumerateFiles("*.lpr", SearchOption.TopDirectoryOnly).ToList(), fileName);
            }

            var dlg = this._saveFileDialogProvider.Create(
                DialogName,
                Properties.Resources.ExportPresetLibraryToSaveAsDialogTitle,
                proposedName,
                Properties.Resources.BrowseForDbFilter,
                (fileName) => this.Export((IDriveModulePresetLibraryConnection)lib, fileName)
                );

            // Show is the last step; Execute does no work after the dialog is opened.
            dlg.Show();
        }
    }
}
