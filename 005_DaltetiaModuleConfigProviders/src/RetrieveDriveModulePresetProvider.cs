/*
 * Loads one stored preset by integer id and converts it for callers, or throws a not-found
 * exception.
 */
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class RetrieveDriveModulePresetProvider
	{
		public DriveModuleLibraryPreset Fetch(LiteDbConnection connection, int id)
		{
			var collDoc = connection.Presets;
			var match	= collDoc.FindById(id);
			// The exception's Data carries the database file path, account id, repository id and
			// requested key, so the caller can tell which library lacked the preset.
			if (match == null)
			{
				var err = new DriveModuleLibraryPresetNotFoundExeception();
				err.Data.Add(Resources.DbFileName, connection.Path);
				err.Data.Add(Resources.AccountId, connection.Info.AccountId);
				err.Data.Add(Resources.RepositoryId, connection.Info.RepositoryId);
				err.Data.Add(Resources.KeyValueName, id);
				throw err;
			}

			var converter	= new PresetConverter();
			return converter.ToExternalPreset(match, connection);
		}
	}
}
