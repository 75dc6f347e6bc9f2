/*
 * Writes a device-clone archive. The caller's archive provider is cast to the LiteDB archive type
 * and kept in the base class's DbProvider. An intent record with the device's interface and model
 * numbers is inserted, then source device info is added, and the device state is added last. When
 * AddSourceDeviceInfo reports true, the fill-preset export runs on the device first.
 */
using LiteDB;
using Daltetia.Data;
using System.ComponentModel.Composition;
using System.IO;

namespace Daltetia.IO.File.Providers
{
    [Export("device.clone.writer", typeof(IDeviceArchiveStateWriterProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DeviceCloneWriterLiteDbProvider
        : ArchiveWriterLiteDbProviderBase, IDeviceArchiveStateWriterProvider
    {
        private readonly ExportFactory<FillPresetEntitiesProvider> _factory;

        [ImportingConstructor]
        public DeviceCloneWriterLiteDbProvider(

            ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesFactory,
            ExportFactory<FillPresetEntitiesProvider> fillPresetEntitiesProviderFactory,
            ExportFactory<Daltetia.Diagnostics.IAppendDeviceInfoToExceptionDataProvider> infoAppenderFactory)
            : base(entityTypesFactory, infoAppenderFactory)
        {
            _factory = fillPresetEntitiesProviderFactory;
        }

        public void Save(IDevice device, IArchiveProvider provider)
        {
            DbProvider = (DeviceStateArchiveLiteDbProvider)provider;

            DbProvider.FileIntentCollection.Insert(new DeviceCloneSettingsIntentionLiteDb()
            {
                InterfaceNo = device.DeviceInfo.InterfaceNo,
                ModelNo = device.DeviceInfo.ModelNo,
            });

            bool ret;
            AddSourceDeviceInfo(device, out ret);
            if (ret)
            {
                // A fresh export is made per call and disposed after Execute. It runs before
                // AddDeviceState, so its effect on the device is present when the state is stored.
                using (var export = _factory.CreateExport())
                {
                    export.Value.Execute(device);
                }
            }

            AddDeviceState(device);
        }
    }
}
