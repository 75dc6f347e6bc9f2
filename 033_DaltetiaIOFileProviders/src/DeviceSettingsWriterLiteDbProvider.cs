/*
 * Writes a device's settings into a LiteDB archive. Save inserts a DeviceSettingsIntentionLiteDb
 * with the device's interface and model numbers, then has the base class add source device info.
 * If that step reports presets, a FillPresetEntitiesProvider refreshes them on the device. Last,
 * AddDeviceState runs. The part is non-shared, so the DbProvider value set by Save belongs to one
 * importer's instance.
 */
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Diagnostics;

namespace Daltetia.IO.File.Providers
{
    [Export("device.settings.writer", typeof(IDeviceArchiveStateWriterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceSettingsWriterLiteDbProvider
      : ArchiveWriterLiteDbProviderBase, IDeviceArchiveStateWriterProvider
    {
        private readonly ExportFactory<FillPresetEntitiesProvider> _fillPresetEntitiesProviderFactory;

        [ImportingConstructor]
        public DeviceSettingsWriterLiteDbProvider(
          ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesFactory,
          ExportFactory<FillPresetEntitiesProvider> fillPresetEntitiesProviderFactory,
          ExportFactory<IAppendDeviceInfoToExceptionDataProvider> infoAppenderFactory)
          : base(entityTypesFactory, infoAppenderFactory)
        {
            _fillPresetEntitiesProviderFactory = fillPresetEntitiesProviderFactory;
        }

        /// ###
        /// <summary>
        ///     Saves the provided device to the database
        /// </summary>
        /// <param name="device">Device to be save into the database.</param>
        /// <param name="provider" />
        public void Save(IDevice device, IArchiveProvider provider)
        {
            // Only a DeviceStateArchiveLiteDbProvider is accepted; any other IArchiveProvider
            // makes the cast throw InvalidCastException, and the result is kept for the base-class
            // calls.
            DbProvider = (DeviceStateArchiveLiteDbProvider) provider;

            DbProvider.FileIntentCollection
                      .Insert(new DeviceSettingsIntentionLiteDb()
                              {
                                  InterfaceNo = device.DeviceInfo.InterfaceNo,
                                  ModelNo = device.DeviceInfo.ModelNo,
                              });

            bool anyPresets;
            AddSourceDeviceInfo(device, out anyPresets);

            // Presets are refreshed only when reported, and before AddDeviceState runs; the filler
            // lives only inside this block and is disposed with its refresh export.
            if (anyPresets)
            {
                using (ExportLifetimeContext<FillPresetEntitiesProvider> context =
                    _fillPresetEntitiesProviderFactory.CreateExport())
                {
                    context.Value.Execute(device);
                }
            }

            AddDeviceState(device);
        }
    }
}
