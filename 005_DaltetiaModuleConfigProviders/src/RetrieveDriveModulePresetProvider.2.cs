using System;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>
	/// Provides <see cref="DriveModuleLibraryPreset"/> Items
	/// </summary>
    internal sealed class RetrieveDriveModulePresetProvider
    {
		/// <summary>
		/// Gets a DriveModuleLibraryPreset by its id or throws an exception (<see cref="DriveModuleLibraryPresetNotFoundExeception"/>)
		/// </summary>
		/// <exception cref="DriveModuleLibraryPresetNotFoundExeception">
		/// Thrown when a database item cannot be found.
		/// </exception>
		public DriveModuleLibraryPreset Fetch(LiteDbConnection connection, Int32 id)
		{
			// A missing id gives null here rather than an exception, hence the explicit check
			// below.
			var presetItem = connection.Presets.FindById(id);

			if (presetItem == null)
			{
				// The exception data records the database path, account, repository and requested
				// id so a failed lookup can be traced to its source file.
				var ex = new DriveModuleLibraryPresetNotFoundExeception();
				ex.Data.Add(Properties.Resources.DbFileName, connection.Path);
				ex.Data.Add(Properties.Resources.AccountId, connection.Info.AccountId);
				ex.Data.Add(Properties.Resources.RepositoryId, connection.Info.RepositoryId);
				ex.Data.Add(Properties.Resources.KeyValueName, id);
				throw ex;
			}

			// The stored record is converted before returning, so callers never get the database
			// document type itself.
			PresetConverter converter = new PresetConverter();
			var result = converter.ToExternalPreset(presetItem, connection);
			return result;
		}
    }
}
