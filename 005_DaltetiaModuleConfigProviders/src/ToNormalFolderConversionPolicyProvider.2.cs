/*
 * Decides whether a folder may become a normal folder. Every rule is checked and each violation
 * message is collected, instead of stopping at the first. The rules forbid the root folder, a
 * locked folder, and a folder with any locked ancestor. The result is valid when the list of
 * violations is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.ModuleConfig.Providers
{

	[Export(typeof(IToNormalFolderPolicyProvider))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal sealed class ToNormalFolderConversionPolicyProvider : IToNormalFolderPolicyProvider
    {
        public FolderConversionPoliciesResult Parse(Folder folder, int maxAllowed)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            //Normal
            //- Only allow non-root folder
            //- Only when it's not locked
            //- Only when it's parent isn't locked

            var violations = new List<string>();
            var results = new FolderConversionPoliciesResult();

            // A folder with no parent is taken to be the root.
            if(folder.Parent == null)
            {
               violations.Add("Operation cannot be applied to root folder");
            }

            if (folder.IsLocked)
            {
                violations.Add("The current folder [" + folder.Name + "] is locked");
            }

            var traverser = new FolderTraverser();
            // The search starts from the parent, so the folder's own lock is reported only by the
            // check above. The first locked ancestor found is the one named in the message.
            var parentHierarchyFolderLocked = traverser.FirstOrDefaultAntecedent(
                folder.Parent, f => f.IsLocked);

            if (parentHierarchyFolderLocked != null)
            {
                violations.Add("The parent folder [" + parentHierarchyFolderLocked.Name.Trim() + "] is locked.");
            }

            results.PolicyViolations = violations.AsReadOnly();
            // Derived from the same list, so IsNoViolations is true exactly when PolicyViolations
            // is empty.
            results.IsNoViolations = !results.PolicyViolations.Any();
            return results;
        }
    }
}
