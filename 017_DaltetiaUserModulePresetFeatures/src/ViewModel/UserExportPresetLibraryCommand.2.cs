/*
 * Exports a user preset library to a file the user picks in a save-file dialog, first proposing a
 * file name based on the existing .lpr files in that dialog's folder. Execute creates a
 * file-naming strategy for this one call and disposes it once the name is computed. It then builds
 * the dialog, whose callback hands the chosen path to the inherited Export.
 */
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.ViewModel;
using Daltetia.ModulePreset.Infrastructure.Commands;
using Daltetia.ModuleConfig;
using Daltetia.UserModulePreset.Features.Module.Properties;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
	/// <summary>
	/// With the shared creation policy, MEF gives every importer the same instance, so the class
	/// keeps only the injected providers and no per-call state.
	/// </summary>
	[Export(typeof(UserExportPresetLibraryCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class UserExportPresetLibraryCommand : ExportPresetLibraryCommand
	{
		private readonly ExportFactory<FileNamingStrategyProvider>  _filenamingFactory;
		private readonly SaveFileDialogFactoryProvider              _saveFileDialogProvider;
		/// <summary>
		/// The same key goes to FetchDialogSetup and Create, so the folder used for naming is the
		/// one tied to this dialog.
		/// </summary>
		private const    string                                     DialogName = @"export.user.preset.library";

		/// <summary>Initializes a new instance of the <see cref="UserExportPresetLibraryCommand" /> class. </summary>
		/// <param name="saveFileDialogProvider">The save as file dialog provider</param>
		/// <param name="exportPresetLibFolderFactory">The preset library folder export factory</param>
		/// <param name="exportPresetLibFactory">The preset library file export factory</param>
		/// <param name="filenamingFactory">The file naming factory</param>
		/// <param name="tasks">The task view model</param> 
		/// <param name="eva">The event aggregator</param>
		[ImportingConstructor] 
		internal UserExportPresetLibraryCommand( 
			SaveFileDialogFactoryProvider                  saveFileDialogProvider,
			ExportFactory<IExportPresetLibraryFolderTask>  exportPresetLibFolderFactory,
			ExportFactory<IExportPresetLibraryTask>        exportPresetLibFactory,
			ExportFactory<FileNamingStrategyProvider>      filenamingFactory,
			BackgroundTasksViewModel                       tasks,
			IEventAggregator                               eva)
			: base(exportPresetLibFolderFactory, exportPresetLibFactory, tasks, eva)
		{
			_filenamingFactory      = filenamingFactory;
			_saveFileDialogProvider = saveFileDialogProvider;
		}

		public override void Execute(object parameter)
		{
			// This cast throws if parameter is some other type, but a null parameter passes it
			// unchanged.
			var lib = (IUserDriveModulePresetLibraryProvider)parameter;

			var filename = string.Empty;

			// The export is released when the using block ends, after the file name is computed.
			using (var factory = _filenamingFactory.CreateExport())
			{
				var dialogSetup = _saveFileDialogProvider.FetchDialogSetup(
					DialogName);
				var defaultName = DefaultFileName;
				// Only .lpr files directly in the selected folder are listed, not those in
				// subfolders, and they are copied into a list before NextName gets them.
				filename = factory.Value.NextName(new System.Collections.Generic.List<System.IO.FileInfo>(dialogSetup.SelectedFolder.EnumerateFiles(@"*.lpr", System.IO.SearchOption.TopDirectoryOnly)), defaultName);
			}

			var dialog = _saveFileDialogProvider.Create(DialogName,
				Properties.Resources.ExportPresetLibraryToSaveAsDialogTitle,
				filename,
				Properties.Resources.BrowseForDbFilter, 
				f => Export((IDriveModulePresetLibraryConnection)lib, f));

			dialog.Show();
		}
	}
}
