/*
 * Base for restore providers that read a device state back from a LiteDB archive reached through
 * DbProvider, which a subclass must set before any call. FetchSourceDevice deserializes the
 * whole-device resource that the archive writer uploads. GetPresetSlotMembers gathers the
 * preset-related entities after checking that they come in matching sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Daltetia.Data;
using Daltetia.IO.File.Providers.Properties;

namespace Daltetia.IO.File.Providers;

internal abstract class ArchiveRestorerLiteDbProviderBase
{
	private readonly ExportFactory<IDataContractSerializerEntityTypesProvider> _typesProviderFactory;

	protected ArchiveRestorerLiteDbProviderBase(ExportFactory<IDataContractSerializerEntityTypesProvider> typesProviderFactory) => _typesProviderFactory = typesProviderFactory;

	protected DeviceStateArchiveLiteDbProvider DbProvider { get; set; }

	protected DeviceState FetchSourceDevice()
	{
		using ExportLifetimeContext<IDataContractSerializerEntityTypesProvider> context = _typesProviderFactory.CreateExport();

		// The known types must match those used when writing, or ReadObject cannot resolve the
		// entity subtypes.
		var types = new HashSet<Type>(context.Value.Create());

		DeviceState sourceDeviceState;

		using (var stream = new MemoryStream())
		{
			DbProvider.DB.FileStorage.Download(Resources.EntireDeviceStateArchiveResourceName, stream);

			stream.Position = 0;

			var serializer = new DataContractSerializer(typeof(DeviceState), types, int.MaxValue, false, true, null);

			sourceDeviceState = (DeviceState)serializer.ReadObject(stream);
		}

		return sourceDeviceState;
	}

	protected List<EntityBase> GetPresetSlotMembers(IEnumerable<EntityBase> entities)
	{
		var presetNames = entities.OfType<ProgData>().OfType<EntityBase>().ToList();
		var slotNames = entities.OfType<ProgName>().ToList();
		var modeBoxes = entities.OfType<ProgFlags>().ToList();

		// Needs at least one of each kind and equal counts, e.g. 8 ProgData, 8 ProgName and 8
		// ProgFlags; any mismatch throws.
		if (presetNames.Count == 0 || presetNames.Count != slotNames.Count || slotNames.Count != modeBoxes.Count)
		{
			throw new InvalidOperationException();
		}

		return presetNames.Union(slotNames).Union(modeBoxes).ToList();
	}
}
