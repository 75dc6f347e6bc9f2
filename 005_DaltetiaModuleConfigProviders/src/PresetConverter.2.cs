/*
 * Maps drive module presets between the public DriveModuleLibraryPreset and the
 * DriveModuleLibraryPresetLiteDb record kept in LiteDB. Going in, the authorisation, input channel
 * and each output channel are copied through Clone. Coming out, the stored objects are assigned as
 * they are, and the connection supplies the origin info for the new preset.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class PresetConverter
    {
        public DriveModuleLibraryPresetLiteDb ToInternalPreset(DriveModuleLibraryPreset source)
        {
            DriveModuleLibraryPresetLiteDb target = new DriveModuleLibraryPresetLiteDb
            {
                Id = source.Id,
                Authorisation = (AuthorisationInfo) source.Authorisation.Clone(),
                InputChannel = (InputDspConfig) source.InputChannel.Clone(),
                OutputChannels = new Collection<OutputDspConfig>(source.OutputChannels
                    .Select(i => (OutputDspConfig) i.Clone()).ToList()),
                SerialNo = source.SerialNo,
                SlotNumber = source.SlotNumber
            };
            return target;
        }

        public DriveModuleLibraryPreset ToExternalPreset(DriveModuleLibraryPresetLiteDb config,
            LiteDbConnection conn)
        {
            DriveModuleLibraryPreset preset = new DriveModuleLibraryPreset(conn.Info.OriginInfo)
            {
                Authorisation = config.Authorisation,
                Id = config.Id,
                InputChannel = config.InputChannel,
                SerialNo = config.SerialNo,
                SlotNumber = config.SlotNumber,
                OutputChannels = config.OutputChannels
            };
            return preset;
        }
    }
}
