/*
 * Builds the save dialog for exporting an OEM preset library, with a suggested file name that does
 * not clash with the existing `.lpr` files in the folder the dialog last used. Execute builds the
 * name and opens the dialog. When a path is chosen, the inherited Export runs with the library
 * passed as the command parameter. The folder-export and library-export task factories, the
 * background task list and the event aggregator are only passed to the base class.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModulePreset.Infrastructure.Commands;
using Daltetia.OemModulePreset.Features.Module.Properties;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Shared MEF part, so every importer gets this single instance.
    /// </summary>
    [Export(typeof(OemExportPresetLibraryCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OemExportPresetLibraryCommand : ExportPresetLibraryCommand
    {
        readonly SaveFileDialogFactoryProvider _saveFileDialogProvider;
        private readonly ExportFactory<FileNamingStrategyProvider> _filenamingFactory;
        /// <summary>
        /// Key under which the dialog provider stores this dialog's setup. It is used both to read
        /// the last selected folder and to create the dialog, so those two stay tied together.
        /// </summary>
        private const string DialogName = "export.oem.preset.library";

        [ImportingConstructor]
        internal OemExportPresetLibraryCommand(SaveFileDialogFactoryProvider saveFileDialogProvider,
                                               ExportFactory<IExportPresetLibraryFolderTask> exportPresetLibFolderFactory,
                                               ExportFactory<IExportPresetLibraryTask> exportPresetLibFactory,
                                               ExportFactory<FileNamingStrategyProvider> filenamingFactory,
                                               BackgroundTasksViewModel tasks, IEventAggregator eva)
            : base(exportPresetLibFolderFactory, exportPresetLibFactory, tasks, eva)
        {
            _saveFileDialogProvider = saveFileDialogProvider;
            _filenamingFactory = filenamingFactory;
        }

        public override void Execute(object parameter)
        {
            // The parameter must implement IMasterDriveModulePresetLibraryProvider, or the cast
            // throws before any dialog appears. The callback later casts the same object to
            // IDriveModulePresetLibraryConnection.
            var lib = (IMasterDriveModulePresetLibraryProvider)parameter;
            string value;
            // The naming strategy is a per-call export that is disposed as soon as the name is
            // computed.
            using (var naming = _filenamingFactory.CreateExport())
            {
                var setup = _saveFileDialogProvider.FetchDialogSetup(DialogName);
                var defaultFileName = DefaultFileName;

                // NextName gets the `.lpr` files directly in the remembered folder, not its
                // subfolders, plus the inherited default name, and returns the suggested name.
                value = naming.Value.NextName(setup.SelectedFolder.EnumerateFiles("*.lpr",
                                                  SearchOption.TopDirectoryOnly).ToList(), defaultFileName);
            }
            // The lambda runs Export only with the path the dialog hands back.
            var dialog = _saveFileDialogProvider.Create(DialogName, Resources.ExportOEMPresetLibraryToSaveAsDialogTitle,
                value,
                Resources.BrowseForDbFilter, (f) => Export((IDriveModulePresetLibraryConnection)lib, f));
            dialog.Show();
        }
    }
}
