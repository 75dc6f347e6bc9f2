/*
 * Decides whether a preset may be added to the given folder, gathering a readable message for each
 * reason against it. It runs the same lock checks on the folder and, through the traverser, from
 * its parent onward. A device folder also fails once it holds more than 50 items. The result lists
 * the messages read-only, and IsNoViolations is true only when there are none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAddPresetToFolderPolicyProvider))]
    internal sealed class AddPresetToFolderPolicyProvider : IAddPresetToFolderPolicyProvider
    {
        public AddPresetPoliciesResult Parse(Folder folder)
        {
            if (folder is null)
                throw new ArgumentNullException(nameof(folder));

            List<string> violations = new List<string>();
            AddPresetPoliciesResult result = new AddPresetPoliciesResult();

            //Lock Checks
            if (folder.IsLocked)
                violations.Add("The current folder [" + folder.Name + "] is locked");

            FolderTraverser traverse = new FolderTraverser();
            Folder testFolder = traverse.FirstOrDefaultAntecedent(folder.Parent, f => f.IsLocked);
            if (testFolder != null)
                violations.Add("The parent folder [" + testFolder.Name.Trim() + "] is locked.");
        
            if (folder.IsDeviceFolder)
            {
                // Example: a device folder holding 50 items passes, so a 51st may be added; 51 or
                // more items report the limit.
                if (folder.SubItems.Count() > 50)
                    violations.Add("Maximum number of preset reach in device folder [" + folder.Name + "]");
            }

            result.PolicyViolations =  violations.AsReadOnly();
            result.IsNoViolations = !result.PolicyViolations.Any();

            return result;
        }
    }
}
