/*
 * Captures a connected device into a SessionDevice so it can be saved in a session. Create first
 * builds the source-device record, copying identity and capability fields from DeviceInfo plus the
 * name and rack fields from Layout, and adds TCP/IP connection details when the device is
 * physical. It then builds the device state from that record's Id, a second copy of most device
 * info fields, and a collection of every layout entity. The provider is non-shared, so each import
 * gets its own instance.
 */
using Daltetia;
using Daltetia.Data;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Cataloguing.Providers
{
    [Export(typeof(IDeviceSessionProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class DeviceSessionProvider : IDeviceSessionProvider
    {
        public SessionDevice Create(IO.IDevice device)
        {
            // The source record is built first because the device state is keyed with its Id.
            var sourceDeviceInfo = AddSourceDeviceInfo(device, out var isPhysicalDevice);

            var deviceSessionState = new SessionDevice
            {
                SourceDeviceInfo = sourceDeviceInfo,
                DeviceState = AddDeviceState(device, sourceDeviceInfo.Id),
            };
            return deviceSessionState;
        }
        /// <summary>
        /// Debug.Assert runs only in debug builds; in release builds an unauthenticated device is
        /// captured and IsAuthenticated is copied as false.
        /// </summary>
        private SessionSourceDeviceInfo AddSourceDeviceInfo(IO.IDevice device, out bool isPhysicalDevice)
        {
            // The provider assumes the caller has already gated device capture on
            // IDeviceSessionSaveValidator.
            System.Diagnostics.Debug.Assert(device.DeviceInfo.IsAuthenticated,
                "DeviceSessionProvider.Create called for an unauthenticated device. The caller must gate on IDeviceSessionSaveValidator.");

            // Every physical device must carry an ITcpipConnection, otherwise the cast below
            // throws InvalidCastException.
            isPhysicalDevice = device is IO.IPhysicalDevice;

            // Rack fields fall back to an empty string when the layout has no location or position
            // entity; DeviceName is read without that guard, so Layout.DeviceName must exist.
            var recordMsqlnfo = new SessionSourceDeviceInfo
            {
                FirmwareVersion = device.DeviceInfo.FirmwareVersion,
                Architecture = device.DeviceInfo.Architecture,
                IsDanteInstalled = device.DeviceInfo.IsDanteInstalled,
                OemBrandId = device.DeviceInfo.OemBrandId,
                ModelNo = device.DeviceInfo.ModelNo,
                InterfaceNo = device.DeviceInfo.InterfaceNo,
                DeviceHandle = device.DeviceInfo.DeviceHandle,
                DeviceName = device.Layout.DeviceName.Value,
                InputChannelCount = device.DeviceInfo.InputChannelCount,
                IsAuthenticated = device.DeviceInfo.IsAuthenticated,
                OemBrandName = device.DeviceInfo.OemBrandName,
                OemModelName = device.DeviceInfo.OemModelName,
                OutputChannelCount = device.DeviceInfo.OutputChannelCount,
                ReportedInterfaceNo = device.DeviceInfo.ReportedInterfaceNo,
                RackLocation = device.Layout.RackLocation?.Value ?? string.Empty,
                RackPosition = device.Layout.RackPosition?.Value ?? string.Empty,
            };
            if (isPhysicalDevice)
            {
                var deviceConn = ((IO.ITcpipConnection)device.Connection);
                // The address is stored as text through ToString, and the device handle is
                // repeated here alongside MAC address and port.
                var phyInfo = new SessionPhysicalDeviceConnectionInfo
                {
                    DeviceHandle = device.DeviceInfo.DeviceHandle,
                    MacAddress = deviceConn.MacAddress,
                    Port = deviceConn.PortNo,
                    IPAddress = deviceConn.Address.ToString(),
                };
                recordMsqlnfo.Connection = phyInfo;
            }

            return recordMsqlnfo;
        }

        
        /// <summary>
        /// Repeats most source fields in a DeviceSessionInfo but leaves out authentication, the
        /// reported interface number and connection details.
        /// </summary>
        private DeviceSessionState AddDeviceState(IO.IDevice device, int id)
        {
            // ToList fixes the entity set at this moment, so later layout changes do not alter the
            // captured list; the entity objects themselves are the same references, not copies.
            var data = device.Layout.AllEntities.ToList();

            var deviceInfo = new DeviceSessionInfo
            {
                Architecture = device.DeviceInfo.Architecture,
                DeviceHandle = device.DeviceInfo.DeviceHandle,
                DeviceName = device.Layout.DeviceName.Value,
                FirmwareVersion = device.DeviceInfo.FirmwareVersion,
                InputChannelCount = device.DeviceInfo.InputChannelCount,
                InterfaceNo = device.DeviceInfo.InterfaceNo,
                IsDanteInstalled = device.DeviceInfo.IsDanteInstalled,
                ModelNo = device.DeviceInfo.ModelNo,
                OemBrandId = device.DeviceInfo.OemBrandId,
                OemBrandName = device.DeviceInfo.OemBrandName,
                OemModelName = device.DeviceInfo.OemModelName,
                OutputChannelCount = device.DeviceInfo.OutputChannelCount,
                RackLocation = device.Layout.RackLocation?.Value ?? string.Empty,
                RackPosition = device.Layout.RackPosition?.Value ?? string.Empty,
            };

            // Collection<T> wraps the list built above without copying it again.
            var deviceState = new DeviceSessionState
            {
                Id = id,
                DeviceInfo = deviceInfo,
                AllEntities = new System.Collections.ObjectModel.Collection<EntityBase>(data),
            };

            return deviceState;
        }
    }
}
