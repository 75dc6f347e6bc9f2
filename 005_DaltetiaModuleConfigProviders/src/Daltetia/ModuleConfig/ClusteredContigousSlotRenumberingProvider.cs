/*
 * Moves the presets directly inside a folder into slots 1 to slotCount. Locked presets that
 * already hold a valid slot stay where they are. The other presets with a valid slot are taken in
 * slot order and keep their slot if it is free, or otherwise take the next free slot above it.
 * Whatever is left, including presets with out-of-range slots, fills the lowest free slots. Only
 * presets whose slot changes are written back, with the root's change notification held off until
 * all of them are done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig
{
  [Export("clustered.contigous.slot.renumbering", typeof(ISlotRenumberingProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class ClusteredContigousSlotRenumberingProvider : ISlotRenumberingProvider
  {
    /// <summary>
    /// Only DriveModulePresetInfo items that are direct children of the folder take part;
    /// subfolders and their contents are left as they are.
    /// </summary>
    public void Execute(Folder folder, int slotCount)
    {
      //phase i - selection
      var allItems = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
      //with valid slot
      var presetsAssignedSlot = allItems.Where(i => i.IsLocked && i.HasValidSlot(slotCount)).ToList();
      //other items
      var presetsUnassignedSlot = allItems.Except(presetsAssignedSlot).ToList();

      //phase ii - slot allocation

      //a) for locked items first:

      //a.i) Slots yet to be assigned
      var yetToAssignedSlots = Enumerable.Range(1, slotCount).Except(presetsAssignedSlot.Select(i => i.SlotNumber)).ToList();

      //a.ii) Assign slots
      var newOrder = presetsUnassignedSlot.Where(i => i.HasValidSlot(slotCount)).OrderBy(i => i.SlotNumber).ToList();

      var resultCollection = new List<Tuple<int, DriveModulePresetInfo>>();
      foreach (var item in newOrder)
      {
        if (yetToAssignedSlots.Contains(item.SlotNumber))
        {
          resultCollection.Add(new Tuple<int, DriveModulePresetInfo>(item.SlotNumber, item));
          yetToAssignedSlots.Remove(item.SlotNumber);
        }
        else
        {
          // Example with slotCount 4 and a locked preset on slot 2: the free slots are 1, 3 and 4,
          // so an unlocked preset on slot 2 gets 3, and a following one on slot 3 gets 4. The list
          // stays ascending (Range, then Except and Remove keep order), so First is the lowest
          // free slot above.
          var slotsQuery = yetToAssignedSlots.Where(i => i > item.SlotNumber);
          // When no free slot lies above, the preset is skipped here and placed later among the
          // unprocessed items, possibly below its old slot.
          if (slotsQuery.Any())
          {
            var slot = slotsQuery.First();
            resultCollection.Add(new Tuple<int, DriveModulePresetInfo>(slot, item));
            yetToAssignedSlots.Remove(slot);
          }
        }
      }

      //a.iii) Allocate slots to unprocessed items
      var query = presetsUnassignedSlot.Except(resultCollection.Select(i => i.Item2));

        var unrocessedItems = query.ToList();
        foreach (var item in unrocessedItems)
      {
        // Takes the lowest free slot; once none remain, FirstOrDefault gives 0, so the preset is
        // recorded with slot 0.
        var slot = yetToAssignedSlots.FirstOrDefault();
        resultCollection.Add(new Tuple<int, DriveModulePresetInfo>(slot, item));
        yetToAssignedSlots.Remove(slot);
      }

      //phase 3 - reorder
      var slotsByChange = resultCollection.Where(i => i.Item1 != i.Item2.SlotNumber).ToList();
      if (slotsByChange.Any())
      {
        try
        {
          folder.Root._isOnChangedEnable = false;
          slotsByChange.ForEach(
            i =>
            {
              // Locked presets reaching this point are those whose slot was not valid, so they go
              // through AssignUnassignedSlot.
              if (i.Item2.IsLocked)
                i.Item2.AssignUnassignedSlot(i.Item1, slotCount);
              else
                i.Item2.SlotNumber = i.Item1;
            });
        }
        finally
        {
          // Runs even if an assignment throws, so notifications are always switched back on and
          // one OnChanged is raised for the whole batch.
          folder.Root._isOnChangedEnable = true;
          folder.Root.OnChanged();
        }
      }
    }
  }

}
