/*
 * Turns a stored LiteDB preset record into a DriveModuleLibraryPreset. It copies the id, serial
 * number, authorisation, channels and slot number one to one.
 */
using Daltetia.Host.Infrastructure;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class DriveModuleLibraryPresetLiteDbConverter
    {
        private DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb preset, string sourceName)
        {
            var result = new DriveModuleLibraryPreset(sourceName)
            {
                Id = preset.Id,
                SerialNo = preset.SerialNo,
                Authorisation = preset.Authorisation,
                InputChannel = preset.InputChannel,
                OutputChannels = preset.OutputChannels,
                SlotNumber = preset.SlotNumber
            };

            return result;
        }

        /// <summary>
        /// The resulting preset is named after the connection's origin info, and the private
        /// overload does the copying.
        /// </summary>
        public DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb preset, LiteDbConnection source)
        {
            return this.ToExternalPreset(preset, source.Info.OriginInfo);
        }
    }
}
