/*
 * Maps a one-based preset slot number from a source device to the destination slot whose preset
 * name matches, returning 0 whenever no match can be made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.File.Providers;

[Export(typeof(IPresetSlotRemapper))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class PresetSlotRemapper : IPresetSlotRemapper
{
	public int Remap(int sourceSlotNumber, IReadOnlyCollection<EntityBase> sourceEntities, IDevice destinationDevice)
	{
		if (sourceSlotNumber <= 0 || sourceEntities == null)
		{
			return 0;
		}

		var destinationPresets = destinationDevice?.Layout?.Presets;

		if (destinationPresets == null)
		{
			return 0;
		}

		// Slot numbers are one-based while preset Index is zero-based, so slot 3 selects Index 2.
		var sourcePreset = destinationPresets.FirstOrDefault(p => p.Index + 1 == sourceSlotNumber);

		if (sourcePreset == null)
		{
			return 0;
		}

		var slotObjectNumber = sourcePreset.Items.OfType<ProgName>().FirstOrDefault()?.ObjectNumber;

		if (!slotObjectNumber.HasValue)
		{
			return 0;
		}

		// The label is taken from the source ProgName that has the same object number as that
		// slot.
		var sourceLabel = Normalise(
			sourceEntities.OfType<ProgName>()
				.FirstOrDefault(p => p.ObjectNumber == slotObjectNumber.Value)
				?.Value
		);

		if (sourceLabel.Length == 0)
		{
			return 0;
		}

		foreach (var candidatePreset in destinationPresets)
		{
			var candidateLabel = Normalise(candidatePreset.Items.OfType<ProgName>().FirstOrDefault()?.Value);

			// The first ordinal match after removing NUL characters and trimming wins, so a label
			// padded with NULs and spaces matches the same text without them.
			if (string.Equals(candidateLabel, sourceLabel, StringComparison.Ordinal))
			{
				return candidatePreset.Index + 1;
			}
		}

		return 0;
	}

	private static string Normalise(string value) => value?.Replace("\0", string.Empty).Trim() ?? string.Empty;
}
