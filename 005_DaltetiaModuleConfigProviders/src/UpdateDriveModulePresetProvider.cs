/*
 * Saves an edited preset over the stored preset with the same Id, cloning its channel configs so
 * the stored copy shares no objects with the caller's.
 */
using System.Linq;
using LiteDB;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class UpdateDriveModulePresetProvider
	{
		public void Update(LiteDbConnection connection, DriveModuleLibraryPreset config)
		{
			var collDoc		= connection.Presets;
			var dbModule	= new DriveModuleLibraryPresetLiteDb
			{
				Authorisation	 = (AuthorisationInfo) config.Authorisation.Clone(),
				InputChannel	 = (InputDspConfig) config.InputChannel.Clone(),
				OutputChannels   = new System.Collections.ObjectModel.Collection<OutputDspConfig>(config.OutputChannels.Select(i => (OutputDspConfig) i.Clone()).ToList()),
				SerialNo		 = config.SerialNo,
				SlotNumber		 = config.SlotNumber,
				Id				= config.Id,
			};
			// LiteDB's Update returns false when no document with this Id exists, so this method
			// never inserts. A missing preset ends in an exception carrying the key and file path.
			if (! collDoc.Update(dbModule))
			{
				var err = new DriveModuleLibraryException(Resources.UpdateDriveModulePresetFailed);
				err.Data.Add(Resources.KeyValueName, config.Id);
				err.Data.Add(Resources.DbFileName, connection.Path);
				throw err;
			}
		}
	}	
}
