/*
 * Turns a live device into a SessionDevice record for saving. The source info copies identity,
 * OEM, channel-count and rack fields, plus the TCP/IP connection details when the device is
 * physical. The device state snapshots the layout's entities alongside a similar info block.
 * Create builds the source info first because the state takes its Id from it.
 */
using Daltetia.Cataloguing;
using Daltetia.Data;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace Daltetia.Cataloguing.Providers;

[Export(typeof(IDeviceSessionProvider))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class DeviceSessionProvider : IDeviceSessionProvider
{
    public SessionDevice Create(IO.IDevice device)
    {
        var sourceDeviceInfo = AddSourceDeviceInfo(device, out var isPhysicalDevice);
        // The state record is given the Id of the source info object just built, so the two parts
        // of the SessionDevice carry the same Id.
        var deviceState = AddDeviceState(device, sourceDeviceInfo.Id);

        return new()
        {
            SourceDeviceInfo = sourceDeviceInfo,
            DeviceState = deviceState
        };
    }

    private SessionSourceDeviceInfo AddSourceDeviceInfo(IO.IDevice device, out bool isPhysicalDevice)
    {
        // Callers gate on IDeviceSessionSaveValidator before calling Create; this
        // assertion catches a regression that bypasses that gate.
        Debug.Assert(
            device.DeviceInfo.IsAuthenticated,
            "DeviceSessionProvider.Create called for an unauthenticated device. The caller must gate on IDeviceSessionSaveValidator.");

        // Only IPhysicalDevice instances get a connection block; for other devices Connection is
        // left unassigned.
        isPhysicalDevice = device is IO.IPhysicalDevice;
        // Rack location and position fall back to an empty string when the layout has no value
        // object for them. DeviceName.Value is read directly, so the layout must supply a
        // DeviceName.
        var sourceDevice = new SessionSourceDeviceInfo()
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
            RackPosition = device.Layout.RackPosition?.Value ?? string.Empty
        };

        if (isPhysicalDevice)
        {
            // The cast requires every physical device's Connection to be an ITcpipConnection; any
            // other connection type throws InvalidCastException here.
            var connection = (IO.ITcpipConnection)device.Connection;
            // The address is stored in its string form, and the device handle is repeated so the
            // connection record identifies its device on its own.
            var physicalConnection = new SessionPhysicalDeviceConnectionInfo()
            {
                DeviceHandle = device.DeviceInfo.DeviceHandle,
                MacAddress = connection.MacAddress,
                Port = connection.PortNo,
                IPAddress = connection.Address.ToString()
            };

            sourceDevice.Connection = physicalConnection;
        }

        return sourceDevice;
    }

    private DeviceSessionState AddDeviceState(IO.IDevice device, int id)
    {
        // The entity sequence is materialised once, so the state holds the entities present at the
        // moment of the call.
        var entities = device.Layout.AllEntities.ToList();
        var info = device.DeviceInfo;

        // Copies the same descriptive fields as the source info but leaves out authentication, the
        // reported interface number and the connection.
        var sessionInfo = new DeviceSessionInfo()
        {
            Architecture = info.Architecture,
            DeviceHandle = info.DeviceHandle,
            DeviceName = device.Layout.DeviceName.Value,
            FirmwareVersion = info.FirmwareVersion,
            InputChannelCount = info.InputChannelCount,
            InterfaceNo = info.InterfaceNo,
            IsDanteInstalled = info.IsDanteInstalled,
            ModelNo = info.ModelNo,
            OemBrandId = info.OemBrandId,
            OemBrandName = info.OemBrandName,
            OemModelName = info.OemModelName,
            OutputChannelCount = info.OutputChannelCount,
            RackLocation = device.Layout.RackLocation?.Value ?? string.Empty,
            RackPosition = device.Layout.RackPosition?.Value ?? string.Empty
        };

        // AllEntities is built from the materialised list.
        return new()
        {
            Id = id,
            DeviceInfo = sessionInfo,
            AllEntities = new(entities)
        };
    }
}
