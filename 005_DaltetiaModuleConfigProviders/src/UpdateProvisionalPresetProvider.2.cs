using System;

namespace Daltetia.ModuleConfig.Providers

{
    internal sealed class UpdateProvisionalPresetProvider
    {
        /// <summary>
        ///     Update the preset record in the provisional settings.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="config"></param>
        public void Update(LiteDbConnection connection, DriveModuleLibraryPreset config)
        {
            // ToInternalPreset clones the channels, so the provisional record is independent of
            // config.
            PresetConverter converter = new PresetConverter();

            // Keyed by the preset Id. Upsert inserts or replaces, and its result is not checked.
            // The record is always marked altered with a local timestamp.
            ProvisionalPresetLiteDb dm = new ProvisionalPresetLiteDb
            {
                Id = config.Id,
                IsAltered = true,
                UpdatedOn = DateTime.Now,
                Preset = converter.ToInternalPreset(config)
            };

            //Make a copy of the presets.
            connection.ProvisionalPresets.Upsert(dm);
        }
    }
}
