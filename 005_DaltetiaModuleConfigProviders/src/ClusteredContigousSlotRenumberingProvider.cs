/*
 * Gives every preset directly under the folder a distinct slot from 1 to slotCount. A preset keeps
 * its slot when that slot is still free. A later preset holding a duplicate moves to the next free
 * higher slot. Presets left without a slot take the lowest free slots in turn. Only changed
 * numbers are written, as one batch while the root's change notifications are off, and then a
 * single OnChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [Export("clustered.contigous.slot.renumbering", typeof(ISlotRenumberingProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ClusteredContigousSlotRenumberingProvider : ISlotRenumberingProvider
	{
		/// <summary>
		/// Generates a new mapping for Each Preset
		/// by redistributing each preset according to slow order and according to
		/// the number of slots available
		/// </summary>
        public void Execute(Folder folder, int slotCount)
        {
            var presets = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
            // Slots above slotCount or below zero are reset to 0 here, so these presets fall into
            // the displaced group handled below.
            presets.Where(i => i.SlotNumber > slotCount || i.SlotNumber < 0).ToList().ForEach(i => i.SlotNumber = 0);

            // Ordering by slot means that among duplicates, the first preset in this order keeps
            // the slot and the rest are moved.
            var contigousFormPresets = presets.Where(i => i.SlotNumber > 0).OrderBy(i => i.SlotNumber).ToList();

            var freeSlots = Enumerable.Range(start: 1, count: slotCount).ToList();

            var map = new List<Tuple<int, DriveModulePresetInfo>>();

            foreach(var i in contigousFormPresets)
            {
                if (freeSlots.Contains(i.SlotNumber))
                {
                    map.Add(new Tuple<int, DriveModulePresetInfo>(i.SlotNumber, i));
                    freeSlots.Remove(i.SlotNumber);
                }
                else
                {
                    // Example with slotCount 4 and two presets on slot 2: the first keeps 2; free
                    // slots are then 1, 3 and 4, so the second gets 3. If no higher slot is free,
                    // the preset stays unmapped and is displaced.
                    var availableSlots = freeSlots.Where(slot => slot > i.SlotNumber);
                    if (availableSlots.Any())
                    {
                        var actualSlot = availableSlots.First();
                        map.Add(new Tuple<int, DriveModulePresetInfo>(actualSlot, i));
                        freeSlots.Remove(actualSlot);
                    }
                }
            } 

            var displaced = presets.Except(map.Select(i => i.Item2)).ToList();
            foreach(var i in displaced)
            {
                // Free slots stay in ascending order, so this is the lowest one left; once none
                // remain, FirstOrDefault yields 0 and the preset is given slot 0.
                var actualSlot = freeSlots.FirstOrDefault();
                map.Add(new Tuple<int, DriveModulePresetInfo>(actualSlot, i));
                freeSlots.Remove(actualSlot);
            }

            var until = map.Where(i => i.Item1 != i.Item2.SlotNumber).ToList();
            if (until.Any())
            {
                var r = folder.Root;
                // The finally block turns notifications back on and raises OnChanged once, even if
                // a setter throws part way through the batch.
                try
                {
                    r._isOnChangedEnable = false;
                    until.ForEach(i => i.Item2.SlotNumber = i.Item1);
                }
                finally
                {
                    r._isOnChangedEnable = true;
                    r.OnChanged();
                }
            }
        }
	}
}
