/*
 * Rewrites the preset slot references inside a binary snapshot of device values so they point at
 * the matching slots on the destination device. Remap walks the blob's big-endian blocks, finds
 * each block's destination entity by object and method number, and passes the slot values through
 * IPresetSlotRemapper. It works on a copy, and it returns the input unchanged when that is null,
 * shorter than 4 bytes or all zero, or when the destination has no entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.IO.File.Providers;

/// <summary>
/// Remaps preset slot numbers inside device snapshot blobs.
/// </summary>
[Export(typeof(ISnapshotBlobPresetSlotRemapper))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class SnapshotBlobPresetSlotRemapper : ISnapshotBlobPresetSlotRemapper
{
	private const int SnapObMethodShift = 6;

	private const int SnapObMethodMindexMask = 0x3F;

	private const int SnapObMethodObjectMask = 0x1FF;

	private const int BlobMethodDataType = 63;

	private const double InfoComponentNumberScale = 200d; // Scale factor for InfoComponentNumber: encoded value / 200 = preset slot

	private readonly IPresetSlotRemapper _presetSlotRemapper;

	[ImportingConstructor]
	public SnapshotBlobPresetSlotRemapper(IPresetSlotRemapper presetSlotRemapper) => _presetSlotRemapper = presetSlotRemapper;

	public byte[] Remap(byte[] snapshotBlob, IReadOnlyCollection<EntityBase> sourceEntities, IDevice destinationDevice)
	{
		if (snapshotBlob == null || snapshotBlob.Length < 4)
		{
			return snapshotBlob;
		}

		if (snapshotBlob.All(b => b == 0))
		{
			return snapshotBlob;
		}

		var allDestinationEntities = destinationDevice?.Layout?.AllEntities;

		if (allDestinationEntities == null)
		{
			return snapshotBlob;
		}

		var result = (byte[])snapshotBlob.Clone();

		int deviceTableVersion = (result[0] << 8) | result[1];
		int blockCount = (result[2] << 8) | result[3];

		// The version chooses between the packed 2-byte header and a 3-byte header made of a
		// 16-bit object number and an 8-bit method number.
		bool methodIdFirstOrdinal = deviceTableVersion >= 1280 || deviceTableVersion == 0;

		int blockParsingBufferOffsetCounter = 4;

		int deviceTableBlockIndex = 0;

		while (deviceTableBlockIndex < blockCount)
		{
			// block offset plus header size check.
			if (blockParsingBufferOffsetCounter + 2 > result.Length)
			{
				// Truncated data ends the walk, and the blocks already rewritten stay in the
				// returned copy.
				break;
			}

			int objectNumber;

			int methodNumber;

			if (methodIdFirstOrdinal)
			{
				// In the packed header, bits 6 to 14 hold the object number and the low 6 bits
				// hold the method number; e.g. 0x0285 gives object 10 and method 5.
				int blockIdHeader = (result[blockParsingBufferOffsetCounter] << 8) | result[blockParsingBufferOffsetCounter + 1];

				objectNumber = (blockIdHeader >> SnapObMethodShift) & SnapObMethodObjectMask;

				methodNumber = blockIdHeader & SnapObMethodMindexMask;

				blockParsingBufferOffsetCounter += 2;
			}
			else
			{
				if (blockParsingBufferOffsetCounter + 3 > result.Length)
				{
					break;
				}

				objectNumber = (result[blockParsingBufferOffsetCounter] << 8) | result[blockParsingBufferOffsetCounter + 1];

				methodNumber = result[blockParsingBufferOffsetCounter + 2];

				blockParsingBufferOffsetCounter += 3;
			}

			// enough bits left?
			if (blockParsingBufferOffsetCounter + 2 > result.Length)
			{
				break;
			}

			var entity = allDestinationEntities.FirstOrDefault(e => (int)e.ObjectNumber == objectNumber && (int)e.MethodNumber == methodNumber);

			bool isBlob = entity?.MethodDataType == BlobMethodDataType;

			// Each block's value is a signed big-endian 16-bit number; for a blob entry it is the
			// length of the data that follows.
			short methodValue = (short)((result[blockParsingBufferOffsetCounter] << 8) | result[blockParsingBufferOffsetCounter + 1]);

			if (!isBlob && entity is PresetComponentNumber)
			{
				// Recall trigger — remap the slot number.
				int remapped = _presetSlotRemapper.Remap(methodValue, sourceEntities, destinationDevice);

				// Slots with no match, and values of zero or below, are written back as 0.
				WriteBigEndianShort(result, blockParsingBufferOffsetCounter, (short)remapped);
			}
			else if (!isBlob && entity is InfoComponentNumber && methodValue != 0)
			{
				// Value / 200 gives the slot plus a fractional part; remap the whole slot and keep the fraction.
				double slotPosition = methodValue / InfoComponentNumberScale;

				// E.g. 700 gives position 3.5, and if slot 3 remaps to 5, then 5.5 encodes as
				// 1100; a negative value truncates to a slot below 1 and is left alone.
				int sourceSlot = (int)System.Math.Truncate(slotPosition);

				if (sourceSlot > 0)
				{
					int remappedSlot = _presetSlotRemapper.Remap(sourceSlot, sourceEntities, destinationDevice);

					double interpolation = slotPosition - sourceSlot;

					double remappedSlotPosition = remappedSlot + interpolation;

					double encoded = System.Math.Round(remappedSlotPosition * InfoComponentNumberScale);

					// The clamp keeps the value in short range before the cast, since a high
					// remapped slot times 200 can exceed 32767.
					short encodedShort = (short)System.Math.Max(short.MinValue, System.Math.Min(short.MaxValue, encoded));

					WriteBigEndianShort(result, blockParsingBufferOffsetCounter, encodedShort);
				}
			}

			blockParsingBufferOffsetCounter += 2;

			if (isBlob)
			{
				// Masking to 16 bits reads the two bytes as an unsigned length, so the blob data
				// is skipped and not parsed as blocks.
				int dataLength = ((result[blockParsingBufferOffsetCounter - 2] << 8) | result[blockParsingBufferOffsetCounter - 1]) & 0xFFFF;

				blockParsingBufferOffsetCounter += dataLength;
			}

			deviceTableBlockIndex++;
		}

		return result;
	}

	private static void WriteBigEndianShort(byte[] buffer, int offset, short value)
	{
		buffer[offset] = (byte)((value >> 8) & 0xFF);
		buffer[offset + 1] = (byte)(value & 0xFF);
	}
}
