/*
 * Writes a device's description and full entity state into a LiteDB archive reached through
 * DbProvider, which a subclass must set first. AddSourceDeviceInfo refuses unauthenticated
 * devices, then inserts a record of firmware, model and brand data into the source-device
 * collection, adding TCP/IP details for physical devices. AddDeviceState serializes every layout
 * entity together with a DeviceInfo snapshot as one DeviceState and uploads it to file storage
 * under the resource name that the restorer downloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.IO.File.Providers.Properties;

namespace Daltetia.IO.File.Providers;

internal abstract class ArchiveWriterLiteDbProviderBase
{
	private readonly ExportFactory<IDataContractSerializerEntityTypesProvider> _factory;

	private readonly ExportFactory<IAppendDeviceInfoToExceptionDataProvider> _infoAppenderFactory;

	protected ArchiveWriterLiteDbProviderBase(ExportFactory<IDataContractSerializerEntityTypesProvider> entityTypesFactory, ExportFactory<IAppendDeviceInfoToExceptionDataProvider> infoAppenderFactory)
	{
		_factory = entityTypesFactory;
		_infoAppenderFactory = infoAppenderFactory;
	}

	protected DeviceStateArchiveLiteDbProvider DbProvider { get; set; }

	protected void AddSourceDeviceInfo(IDevice device, out bool isPhysicalDevice)
	{
		if (!device.DeviceInfo.IsAuthenticated)
		{
			// The appender attaches the device to the exception before it is thrown, and
			// isPhysicalDevice is never assigned on this path.
			var exception = new SecurityException();

			using (var context = _infoAppenderFactory.CreateExport())
			{
				context.Value.Append(device, exception, nameof(device));
			}

			throw exception;
		}

		isPhysicalDevice = device is IPhysicalDevice;

		var networkInfo = new SourceDeviceInfoLiteDb
		{
			FirmwareVersion = device.DeviceInfo.FirmwareVersion,
			Architecture = device.DeviceInfo.Architecture,
			IsDanteInstalled = device.DeviceInfo.IsDanteInstalled,
			OemBrandId = device.DeviceInfo.OemBrandId,
			ModelNo = device.DeviceInfo.ModelNo,
			InterfaceNo = device.DeviceInfo.InterfaceNo
		};

		if (isPhysicalDevice)
		{
			// A physical device must expose an ITcpipConnection; any other connection type makes
			// this cast throw.
			var connection = (ITcpipConnection)device.Connection;

			var info = new PhysicalDeviceConnectionInfo
			{
				MacAddress = connection.MacAddress,
				Port = connection.PortNo,
				IPAddress = connection.Address.ToString()
			};

			networkInfo.Connection = info;
		}

		DbProvider.SourceDeviceCollection.Insert(networkInfo);
	}

	protected void AddDeviceState(IDevice device)
	{
		HashSet<Type> types;

		using (ExportLifetimeContext<IDataContractSerializerEntityTypesProvider> context = _factory.CreateExport())
		{
			// The export context is disposed as soon as the known-type set has been copied out.
			types = new HashSet<Type>(context.Value.Create());
		}

		// Preserving object references keeps a shared entity as one object with references instead
		// of copies; the restorer builds its serializer with the same arguments.
		var serializer = new DataContractSerializer(typeof(DeviceState), types, int.MaxValue, false, true, null);

		var entities = device.Layout.AllEntities.ToList();

		IDeviceInfo info = device.DeviceInfo;

		// DeviceName uses the layout's name and falls back to the device info name when that is
		// blank or whitespace; a missing rack location or position becomes an empty string.
		var deviceInfo = new DeviceInfo
		{
			Architecture = info.Architecture,
			DeviceHandle = info.DeviceHandle,
			DeviceName = string.IsNullOrWhiteSpace(device.Layout.DeviceName.Value) ? device.DeviceInfo.DeviceName : device.Layout.DeviceName.Value,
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

		var archive = new DeviceState
		{
			DeviceInfo = deviceInfo,
			AllEntities = new(entities)
		};

		using (var stream = new MemoryStream())
		{
			serializer.WriteObject(stream, archive);
			// Rewind after writing so that the upload reads the serialized bytes from their start.
			stream.Position = 0;

			DbProvider.DB.FileStorage.Upload(Resources.EntireDeviceStateArchiveResourceName, Resources.EntireDeviceStateArchiveResourceFileName, stream);
		}
	}
}
