/*
 * Builds the external DriveModuleLibraryPreset from its LiteDB storage record by copying the
 * stored fields and naming the result after the connection's origin.
 */
using Daltetia.Data;

namespace Daltetia.ModuleConfig.Providers
{
    sealed class DriveModuleLibraryPresetLiteDbConverter
    {
        /// <summary>
        /// Unlike the factory, this copies the stored Id; the SerialNo and the channel collections
        /// are assigned as they are, not rebuilt.
        /// </summary>
        DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb preset, string sourceName)
        {
            var entity = new DriveModuleLibraryPreset(sourceName)
            {
                Id = preset.Id,
                SerialNo = preset.SerialNo,                                
                Authorisation = preset.Authorisation,
                InputChannel = preset.InputChannel,
                OutputChannels = preset.OutputChannels,                
                SlotNumber = preset.SlotNumber
            };
            return entity;
        }

        public DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb preset, LiteDbConnection source)
        {
            // The connection's Info.OriginInfo becomes the preset's source name.
            return ToExternalPreset(preset, source.Info.OriginInfo);
        }
    }
}
