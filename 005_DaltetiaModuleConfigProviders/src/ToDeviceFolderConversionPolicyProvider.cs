using System;
using System.Collections.Generic;
using LiteDB;
using System.Linq;
using Daltetia.Data;
using System.ComponentModel.Composition;
using Daltetia.IO;

namespace Daltetia.ModuleConfig.Providers
{
	[Export(typeof(IToDeviceFolderPolicyProvider))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
	internal sealed class ToDeviceFolderConversionPolicyProvider : IToDeviceFolderPolicyProvider
	{
		/// <summary>
		/// Policies:
		/// + Not the root folder
		/// + Sub folders not permitted
		/// + No nested locked folders
		/// + No more than maxAllowed presets in folder
		/// + Locked presets cannot exist in 2 different physical slots.  If you want to move lock preset to new slot, unlock it first.
		/// + No more than 4 outputs per preset
		/// </summary>
		/// <param name="folder">Place holder containing the presets to be moved onto the hardware.</param>
		/// <param name="maxAllowed">Maximum number of presets the device folder can hold.</param>
		public FolderConversionPoliciesResult Parse(Folder folder, int maxAllowed)
		{
			if (folder == null)
				throw new ArgumentNullException(nameof(folder));
			var violations = new List<string>();
			var results = new FolderConversionPoliciesResult();

			if (folder.Parent == null)
			{ 
				violations.Add("Operation cannot be applied to root folder");
			}

			// Folder must not be locked
			if (folder.IsLocked)
			{ 
				violations.Add(string.Concat("The current folder [", folder.Name, "] is locked"));
			}

			// Ensure none of the parent nodes are locked otherwise the content (child presets) will be inadvertently moved
			var traverser	= new FolderTraverser();
			// The search starts at the parent, because the folder's own lock is reported
			// separately above.
			var lockedParent = traverser.FirstOrDefaultAntecedent(folder.Parent, (f) => f.IsLocked);
			if (lockedParent != null)
			{ 
				violations.Add("The parent folder [" + lockedParent.Name.Trim() + "] is locked.");
			}

			// Sub folders aren't permitted
			var containSubFolders = folder.SubItems.OfType<Folder>();
			if (containSubFolders.Any())
			{
				violations.Add("Sub folders are not permitted in device folders.  Remove or move the sub folder(s) else where.");
			}

			var presets = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
			// Exactly maxAllowed presets is accepted; maxAllowed + 1 is a violation.
			if (presets.Count > maxAllowed)
			{
				violations.Add($"There are too many presets in the folder.  No more than {maxAllowed} presets can exist in device folder.");
			}

			// Check for output counts
			var invalidOuputCounts = presets.Where(p => p.OutputCount > 4).ToList();
			if (invalidOuputCounts.Any())
			{
				var badPresets = string.Join(", ", invalidOuputCounts.Select(p => $"{p.Name} {p.OutputCount}"));
				violations.Add("Presets with more than 4 outputs aren't supported in device memory: " + badPresets);
			}

			// Unlocked presets and presets without a valid slot are ignored, so only two or more
			// locked presets in one valid slot count as a clash.
			var lockedHWSlot = presets.Where(p => p.IsLocked && p.HasValidSlot(maxAllowed))  // Presets already locked with a valid slot
								      .GroupBy(p => p.SlotNumber) // Get all that have the same slot number
								      .Where(g => g.Count() > 1) // If the select counter is > 1 then report as bad
								      .ToList();
			if (lockedHWSlot.Any())
			{
				var badGrouping = string.Join("; ", lockedHWSlot.Select(g => $"slot {g.Key}: {string.Join(", ", g.Select(p => p.Name?.Trim()))}"));
				violations.Add("Locked presets cannot share a slot number.  Unlock one of them first: " + badGrouping);
			}

			results.PolicyViolations = violations.AsReadOnly();
			// True only when the list is empty.
			results.IsNoViolations = !results.PolicyViolations.Any();
			return results;
		}
	}
}
