/*
 * Writes a device's factory settings into a LiteDB archive. Save first records a
 * DeviceFactorySettingsIntentionLiteDb holding the device's model and interface numbers. The base
 * class then adds source device info, and preset entities are refreshed on the device when that
 * step reports presets. Last, the base class adds the device state. The part is non-shared, so
 * each importer gets its own instance and DbProvider value.
 */
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Diagnostics;

namespace Daltetia.IO.File.Providers
{
    [Export("device.factory.settings.writer", typeof(IDeviceArchiveStateWriterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceFactorySettingsWriterLiteDbProvider
        : ArchiveWriterLiteDbProviderBase, IDeviceArchiveStateWriterProvider
    {
        private readonly ExportFactory<FillPresetEntitiesProvider> _factory;

        [ImportingConstructor]
        public DeviceFactorySettingsWriterLiteDbProvider(
            ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesFactory,
            ExportFactory<FillPresetEntitiesProvider> fillPresetEntitiesProviderFactory,
            ExportFactory<IAppendDeviceInfoToExceptionDataProvider> infoAppenderFactory)
            : base(entityTypesFactory, infoAppenderFactory)
        {
            _factory = fillPresetEntitiesProviderFactory;
        }

        /// ###
        /// <summary>
        ///     Saves the provided device to the database
        /// </summary>
        /// <param name="device">Device to be save into the database.</param>
        /// <param name="provider" />
        public void Save(IDevice device, IArchiveProvider provider)
        {
            // The provider must be a DeviceStateArchiveLiteDbProvider, or the cast throws
            // InvalidCastException; it is kept in DbProvider for the base-class calls below.
            DbProvider = (DeviceStateArchiveLiteDbProvider) provider;

            DbProvider.FileIntentCollection
                      .Insert(new DeviceFactorySettingsIntentionLiteDb()
                              {
                                  InterfaceNo = device.DeviceInfo.InterfaceNo,
                                  ModelNo = device.DeviceInfo.ModelNo,
                              });

            bool anyPresets;
            AddSourceDeviceInfo(device, out anyPresets);

            // The refresh runs only when AddSourceDeviceInfo reports presets, and finishes or
            // waits out its limit before AddDeviceState; the filler is disposed right after.
            if (anyPresets)
            {
                using (ExportLifetimeContext<FillPresetEntitiesProvider> context =
                    _factory.CreateExport())
                {
                    context.Value.Execute(device);
                }
            }

            AddDeviceState(device);
        }
    }
}
