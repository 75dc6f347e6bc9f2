/*
 * Builds a SessionDeviceClone snapshot from an authenticated live device, holding its identity and
 * connection details plus its entities. GetDeviceCloneInfo builds the source info first, which may
 * fill in missing rack fields on the device itself. It then builds the state, which copies those
 * same rack fields, so this order keeps both parts consistent. The source info's Id is passed to
 * the state so the two records can be tied together.
 */
namespace Daltetia.Cataloguing.Providers
{
    using Daltetia.Cataloguing;
    using Daltetia.Data;
    using Daltetia.IO;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security;

    [Export(typeof(IDeviceSessionCloneProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class DeviceSessionCloneProvider : IDeviceSessionCloneProvider
    {
        [Import]
        internal IDataContractSerializerEntityTypesProvider _entityTypesProvider;
        [Import]
        internal Daltetia.Security.ISecureStringToStringConverter _converter;

        protected DeviceStateLiteDbProvider DbProvider { get; set; }

        public SessionDeviceClone GetDeviceCloneInfo(IDevice device)
        {
            SessionSourceDeviceInfo sourceInfo = AddSourceDeviceInfo(device, out bool isPhysicalDevice);

            return new SessionDeviceClone
            {
                SourceDeviceInfo = sourceInfo,
                DeviceState = AddDeviceState(device, sourceInfo.Id)
            };
        }
        
        private SessionSourceDeviceInfo AddSourceDeviceInfo(IDevice device, out bool isPhysicalDevice)
        {
            // Unauthenticated devices are rejected before anything is read or written, so their
            // rack fields are never changed.
            if (!device.DeviceInfo.IsAuthenticated)
            {
                throw new SecurityException();
            }

            isPhysicalDevice = device is IPhysicalDevice;
            // If either rack field is null, both are overwritten from the layout, so a
            // RackLocation that was already set is also replaced when only RackPosition is null.
            // Example: location "A" with position null becomes the first DeviceIdRackLocation
            // entity's value, or an empty string if the layout has none.
            if (device.DeviceInfo.RackLocation is null || device.DeviceInfo.RackPosition is null)
            {
                device.DeviceInfo.RackLocation = device.Layout.AllEntities.OfType<DeviceIdRackLocation>()?.FirstOrDefault()?.Value ?? "";
                device.DeviceInfo.RackPosition = device.Layout.AllEntities.OfType<DeviceIdRackPosition>()?.FirstOrDefault()?.Value ?? "";
            }

            // Copies the device info fields into the clone record, including the rack values that
            // may have just been filled in.
            SessionSourceDeviceInfo sourceDeviceInfo = new SessionSourceDeviceInfo
            {
                FirmwareVersion = device.DeviceInfo.FirmwareVersion,
                Architecture = device.DeviceInfo.Architecture,
                IsDanteInstalled = device.DeviceInfo.IsDanteInstalled,
                OemBrandId = device.DeviceInfo.OemBrandId,
                ModelNo = device.DeviceInfo.ModelNo,
                InterfaceNo = device.DeviceInfo.InterfaceNo,
                DeviceHandle = device.DeviceInfo.DeviceHandle,
                DeviceName = device.DeviceInfo.DeviceName,
                InputChannelCount = device.DeviceInfo.InputChannelCount,
                IsAuthenticated = device.DeviceInfo.IsAuthenticated,
                OemBrandName = device.DeviceInfo.OemBrandName,
                OemModelName = device.DeviceInfo.OemModelName,
                OutputChannelCount = device.DeviceInfo.OutputChannelCount,
                ReportedInterfaceNo = device.DeviceInfo.ReportedInterfaceNo,
                RackLocation = device.DeviceInfo.RackLocation,
                RackPosition = device.DeviceInfo.RackPosition
            };

            // Only physical devices get connection details, and other devices leave Connection
            // unset.
            if (isPhysicalDevice)
            {
                // The cast assumes every physical device has a TCP/IP connection, and any other
                // connection type throws InvalidCastException here.
                var connection = (ITcpipConnection)device.Connection;

                SessionPhysicalDeviceConnectionInfo physicalDeviceConnectionInfo = new SessionPhysicalDeviceConnectionInfo
                {
                    DeviceHandle = device.DeviceInfo.DeviceHandle,
                    MacAddress = connection.MacAddress,
                    Port = connection.PortNo,
                    IPAddress = connection.Address.ToString()
                };

                sourceDeviceInfo.Connection = physicalDeviceConnectionInfo;
            }

            return sourceDeviceInfo;
        }

        /// <summary>
        /// Builds the serialisable state from a second copy of the device info, which has no
        /// IsAuthenticated or ReportedInterfaceNo, together with the layout's entities.
        /// </summary>
        private DeviceSessionState AddDeviceState(IDevice device, int id)
        {
            HashSet<Type> knownTypes = new HashSet<Type>(_entityTypesProvider.Create());
            var deviceSessionStateSerializer = new DataContractSerializer(typeof(DeviceSessionState), knownTypes, maxItemsInObjectGraph: int.MaxValue, ignoreExtensionDataObject: false, preserveObjectReferences: true, dataContractSurrogate: null);
            // ToList copies the entity references, so the state's collection is separate from the
            // layout's list but holds the same entity objects, and later changes to an entity's
            // values show in the snapshot.
            List<EntityBase> deviceEntities = device.Layout.AllEntities.ToList();
            IDeviceInfo deviceInfo = device.DeviceInfo;
            var deviceSessionState = new DeviceSessionState
            {
                Id = id,
                DeviceInfo = new DeviceSessionInfo
                {
                    Architecture = deviceInfo.Architecture,
                    DeviceHandle = deviceInfo.DeviceHandle,
                    DeviceName = deviceInfo.DeviceName,
                    FirmwareVersion = deviceInfo.FirmwareVersion,
                    InputChannelCount = deviceInfo.InputChannelCount,
                    InterfaceNo = deviceInfo.InterfaceNo,
                    IsDanteInstalled = deviceInfo.IsDanteInstalled,
                    ModelNo = deviceInfo.ModelNo,
                    OemBrandId = deviceInfo.OemBrandId,
                    OemBrandName = deviceInfo.OemBrandName,
                    OemModelName = deviceInfo.OemModelName,
                    OutputChannelCount = deviceInfo.OutputChannelCount,
                    RackLocation = device.DeviceInfo.RackLocation,
                    RackPosition = device.DeviceInfo.RackPosition
                },
                AllEntities = new Collection<EntityBase>(deviceEntities)
            };

            return deviceSessionState;
        }
    }
}
