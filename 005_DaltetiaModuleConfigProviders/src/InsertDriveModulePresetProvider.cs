using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Stores a new preset with a new serial number, together with the empty attachments record
    /// that the provisional (recovery) providers expect every preset to have.
    /// </summary>
    internal sealed class InsertDriveModulePresetProvider
    {
        public IDriveModuleLibraryPreset Insert(LiteDbConnection connection, NewDriveModuleLibraryPreset config)
        {
            var preset = new DriveModuleLibraryPresetLiteDb
            {
                Authorisation = (AuthorisationInfo)config.Authorisation?.Clone(),
                InputChannel = (InputDspConfig)config.InputChannel.Clone(),
                OutputChannels = new Collection<OutputDspConfig>(config.OutputChannels.Select(i => (OutputDspConfig)i.Clone()).ToList()),
                SerialNo = Guid.NewGuid(),
                SlotNumber = config.SlotNumber
            };

            connection.Presets.Insert(preset);
            connection.PresetAttachmentsInfo.Insert(new DriveModuleLibraryPresetAttachmentsInfoLiteDb { PresetId = preset.Id });

            return new PresetConverter().ToExternalPreset(preset, connection);
        }
    }
}
