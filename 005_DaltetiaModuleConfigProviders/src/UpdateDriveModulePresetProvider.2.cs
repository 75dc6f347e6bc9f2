/*
 * Writes an edited drive module preset back to the Presets collection by its Id. The LiteDB record
 * gets clones of the authorisation, input and output channels, so the stored record does not share
 * those objects with the caller's preset.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.ModuleConfig.Providers.Properties;

namespace Daltetia.ModuleConfig.Providers
{
    internal sealed class UpdateDriveModulePresetProvider
    {
        /// <summary>
        ///     Update a DM.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="config"></param>
        public void Update(LiteDbConnection connection, DriveModuleLibraryPreset config)
        {
            DriveModuleLibraryPresetLiteDb dm = new DriveModuleLibraryPresetLiteDb
            {
                Authorisation = (AuthorisationInfo) config.Authorisation.Clone(),
                InputChannel = (InputDspConfig) config.InputChannel.Clone(),
                OutputChannels = new Collection<OutputDspConfig>(config.OutputChannels.Select(i=>(OutputDspConfig)i.Clone()).ToList()),
                SerialNo = config.SerialNo,
                SlotNumber = config.SlotNumber,
                Id = config.Id
            };
            // A false result from Update, for example when no record has this Id, throws
            // DriveModuleLibraryException with the id and database file path in its Data.
            if (!connection.Presets.Update(dm))
            {
                DriveModuleLibraryException exception =
                    new DriveModuleLibraryException(
                        Resources.UpdateDriveModulePresetFailed);
                exception.Data.Add(Resources.KeyValueName, config.Id);
                exception.Data.Add(Resources.DbFileName, connection.Path);
                throw exception;
            }
        }
    }
}
