/*
 * Checks whether a folder may become a device folder and reports every broken rule rather than
 * stopping at the first. The rules are: the folder is not the root, neither it nor an ancestor is
 * locked, it has no sub folders, it holds at most maxAllowed presets, and no preset has more than
 * 4 outputs. The result carries the messages as a read-only list, plus a flag that is true only
 * when that list is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IToDeviceFolderPolicyProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ToDeviceFolderConversionPolicyProvider : IToDeviceFolderPolicyProvider
    {
        public FolderConversionPoliciesResult Parse(Folder folder, int maxAllowed)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            List<string> violations = new List<string>();
            FolderConversionPoliciesResult context = new FolderConversionPoliciesResult();

            if (folder.Parent == null) violations.Add("Operation cannot be applied to root folder");
            if (folder.IsLocked) violations.Add("The current folder [" + folder.Name + "] is locked");

            FolderTraverser traverser = new FolderTraverser();
            // The search starts at the parent, so the folder's own lock is reported only by the
            // check above. For a root folder the parent passed here is null.
            Folder locked = traverser.FirstOrDefaultAntecedent(folder.Parent, f => f.IsLocked);
            if (locked != null) violations.Add("The parent folder [" + locked.Name.Trim() + "] is locked.");

            //Cannot have sub folders in device folders
            IEnumerable<Folder> subFolders = folder.SubItems.OfType<Folder>();
            if (subFolders.Any()) violations.Add("Sub folders are not permitted in device folders.  Remove or move the sub folder(s) else where.");

            //Cannot have more than the allowed number of presets
            List<DriveModulePresetInfo> presets = folder.SubItems.OfType<DriveModulePresetInfo>().ToList();
            // The comparison is strictly greater: with maxAllowed 8, eight direct presets pass and
            // nine fail.
            if (presets.Count > maxAllowed)
                violations.Add(
                    $"There are too many presets in the folder.  No more than {maxAllowed} presets can exist in device folder.");

            //Cannot have any more than 4 outputs
            List<DriveModulePresetInfo> presetsWithTooManyOutputs = presets.Where(p => p.OutputCount > 4).ToList();
            if (presetsWithTooManyOutputs.Any())
            {
                // Each offender is listed as name and count, so presets A with 6 outputs and B
                // with 5 give "A 6, B 5".
                string names =
                    string.Join(", ",
                        presetsWithTooManyOutputs.Select(p => $"{p.Name} {p.OutputCount}"));
                violations.Add("Presets with more than 4 outputs aren't supported in device memory: " + names);
            }

            context.PolicyViolations = violations.AsReadOnly();
            context.IsNoViolations = !context.PolicyViolations.Any();

            return context;
        }
    }
}
