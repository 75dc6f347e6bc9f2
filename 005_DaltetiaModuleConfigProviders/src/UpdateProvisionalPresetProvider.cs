/*
 * Stores an edited preset as a provisional record marked altered and stamped with local time. The
 * record is keyed by the preset's Id.
 */
using System;

namespace Daltetia.ModuleConfig.Providers
{
	internal sealed class UpdateProvisionalPresetProvider
	{
		public void Update(LiteDbConnection connection, DriveModuleLibraryPreset config)
		{
			var converter		  = new PresetConverter();
			ProvisionalPresetLiteDb	dbConfig		  = new ProvisionalPresetLiteDb
			{
				Id			  = config.Id,
				IsAltered	   = true,
				UpdatedOn	   = DateTime.Now,
				Preset		  = converter.ToInternalPreset(config),
			};

			// Upsert inserts a record for a new Id or replaces the existing one.
			connection.ProvisionalPresets.Upsert(dbConfig);
		}
	}
}
