/*
 * Lets the user pick a preset library file, copies it under a new GUID name into the
 * ApplicationData folder from the folders provider, then registers the copy. TryAddLibrary tries
 * to open the copy. On failure it runs a format upgrade on a thread-pool thread and tries to open
 * it once more. A successful open passes the connection to the abstract AddLibrary, and each
 * failure path shows a message through DialogProvider. Subclasses supply the dialog texts, the
 * remembered browse folder and AddLibrary. Each export factory product is disposed by a using
 * block.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Win32;

using Prism.Events;

using Daltetia.Database;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.Commands;

public abstract class ImportPresetLibraryCommand : ICommand
{
#pragma warning disable CS0067 // The event 'ImportPresetLibraryCommand.CanExecuteChanged' is never used
	public event EventHandler? CanExecuteChanged;
#pragma warning restore CS0067 // The event 'ImportPresetLibraryCommand.CanExecuteChanged' is never used

	/// <summary>
	/// The command is always executable, and CanExecuteChanged is never raised.
	/// </summary>
	public bool CanExecute(object? parameter) => true;

	public async void Execute(object? parameter)
	{
		var openFileDialog = new OpenFileDialog
		{
			Multiselect = false,
			Filter = BrowseForDbFilter,
			Title = DialogTitle,
			InitialDirectory = LastBrowseFolder
		};

		// A cancelled dialog ends the command. LastBrowseFolder changes only after a confirmed
		// pick, so the next dialog opens in that file's folder.
		if (openFileDialog.ShowDialog() != true) return;
		LastBrowseFolder = Path.GetDirectoryName(openFileDialog.FileName);
		await Import(openFileDialog.FileName);
	}

	public async Task Import(string filename)
	{
		// foldersLtc stays alive for the whole import, including TryAddLibrary.
		using (var foldersLtc = _foldersFactory.CreateExport())
		{
			//Select the temporary folder to retrieve file and move it to folder. After moving, verify the database.
			var targetFoler = foldersLtc.Value
				.Create()
				.First(i => i.FolderType == Environment.SpecialFolder.ApplicationData);
			// The GUID name has no extension. Each import gets a distinct path, so File.Copy,
			// which does not overwrite, does not collide with an earlier import of the same file.
			var newName = Path.Combine(targetFoler.Directory.FullName,Guid.NewGuid().ToString());
			try
			{
				File.Copy(filename, newName);
			}
			catch (System.UnauthorizedAccessException)
			{
				await DialogProvider.ShowMessageAsync(UnableToCreateLib, TryAgainSoon);
			}
			catch (IOException)
			{
				await DialogProvider.ShowMessageAsync(UnableToCreateLib, TryAgainSoon);
			}
			await TryAddLibrary(newName, false);
		}
	}

	protected abstract string BrowseForDbFilter { get; }
	protected abstract string DialogTitle { get; }
	protected abstract string LastBrowseFolder { get; set; }
	protected abstract string UnableToCreateLib { get; }
	protected abstract string TryAgainSoon { get; }
	private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _libConnectorFac;
	private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _upgradeDbFormatFac;

	protected abstract Task<bool> AddLibrary(
			string filePath,
			IDriveModulePresetLibraryConnection lib,
			bool conversionApplied);
	/// <summary>
	/// Opens the file, upgrading its format only if the first open fails. AddLibrary is reached
	/// only with an open connection.
	/// </summary>
	protected async Task TryAddLibrary(string filePath, bool conversionApplied)
	{
		using (var connectorExport = _libConnectorFac.CreateExport())
		{
			var isOpened = connectorExport.Value.TryOpen(filePath, out var connection);
			// if can't open the library then upgrade it.
			if (!isOpened)
			{
				using (var ltc = _upgradeDbFormatFac.CreateExport())
				{
					try
					{
						// The upgrade runs on Task.Run to keep the calling thread free. Its
						// progress callback ignores every report.
						var res = await Task.Run(
							() => ltc.Value.Upgrade(filePath, f => { }));
						// The second TryOpen reassigns connection. The open counts as a success
						// only if the upgrade returns Success and the reopen succeeds.
						if (res.Result == UpgradeDatabaseResults.Success
						    &&
						    connectorExport.Value.TryOpen(filePath, out connection)) isOpened = true;
						else isOpened = false;
					}
					catch (Exception)
					{
						isOpened = false;
						await DialogProvider.ShowMessageAsync(UnableToCreateLib, TryAgainSoon);
						return;
					}
				}
			}
			// failed to upgrade, tell user to try again later.
			if (isOpened)
			{
				// connection is non-null here because isOpened is true only after a TryOpen that
				// returned true.
				var result = await AddLibrary(filePath, connection!, conversionApplied);
				if (!result)
				{
					// When AddLibrary returns false, the message names the file path instead of
					// the generic retry text.
					await DialogProvider.ShowMessageAsync(UnableToCreateLib,
						$"The file at {filePath} couldn't be loaded.");
				}
			}
			else
			{
				await DialogProvider.ShowMessageAsync(UnableToCreateLib, TryAgainSoon);
			}
		}
	}

	/// <summary>
	/// Returns an open connection only when the upgrade reports Success and TryOpen succeeds.
	/// Otherwise, including when the upgrade throws, it returns null.
	/// </summary>
	private async Task<IDriveModulePresetLibraryConnection?> Upgrade(string filePath, ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> connectorExport)
	{
		using (var ltc = _upgradeDbFormatFac.CreateExport())
		{
			try
			{
				var res = await Task.Run(
					() => ltc.Value.Upgrade(filePath, (f) => { }));
				if (res.Result == UpgradeDatabaseResults.Success
				    &&
				    connectorExport.Value.TryOpen(filePath, out var conecction)
				)
					return conecction ;
			}
			catch (Exception)
			{
			}
		}
		return null;
	}


	protected ImportPresetLibraryCommand(
		ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> libConnectorFac,
		ExportFactory<IUpgradeDatabaseFormatProvider> upgradeDbFormatFac,
		ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory,
		DialogProvider dialogProvider,
		IEventAggregator eventAggregator,
		IDiscoveredPresetLibraries presetLibraries)
	{
		_libConnectorFac = libConnectorFac;
		_upgradeDbFormatFac = upgradeDbFormatFac;
		_foldersFactory = foldersFactory;
		DialogProvider = dialogProvider;
		EventAggregator = eventAggregator;
		PresetLibraries = presetLibraries;
	}

	#region Protected Props

	protected IDiscoveredPresetLibraries PresetLibraries { get; }
	protected DialogProvider DialogProvider { get; }
	protected IEventAggregator EventAggregator { get; }
	private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;

	#endregion // Protected Props
}
