/*
 * Decides whether a new folder may be created inside the given folder, gathering a readable
 * message for each reason against it. It refuses when the folder is locked, when the traverser
 * finds a locked folder from its parent onward, or when the folder is a device folder.
 * IsNoViolations is true only when no message was added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAddFolderPolicyProvider))]
    internal sealed class AddFolderPolicyProviderProvider : IAddFolderPolicyProvider
    {
        public AddFolderPoliciesResult Parse(Folder folder)
        {
            if (folder is null)
                throw new ArgumentNullException(nameof(folder));

            List<string> violations = new List<string>();
            AddFolderPoliciesResult result = new AddFolderPoliciesResult();

            //Lock Checks
            if (folder.IsLocked)
                violations.Add("The current folder [" + folder.Name + "] is locked");

            FolderTraverser traverse = new FolderTraverser();
            // The search starts at Parent because the folder itself was checked just above; a null
            // result means no locked folder was found.
            Folder testFolder = traverse.FirstOrDefaultAntecedent(folder.Parent, f => f.IsLocked);
            if (testFolder != null)
                violations.Add("The parent folder [" + testFolder.Name.Trim() + "] is locked.");

            if (folder.IsDeviceFolder)
                violations.Add("Cannot add a new folder to device folder [" + folder.Name + "]");

            result.PolicyViolations = violations.AsReadOnly();
            result.IsNoViolations = !result.PolicyViolations.Any();

            return result;
        }
    }
}
