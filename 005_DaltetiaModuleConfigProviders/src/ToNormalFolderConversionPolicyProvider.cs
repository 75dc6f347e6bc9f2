/*
 * Checks whether a folder may be converted to a normal folder and returns every rule it breaks,
 * not just the first. A folder is refused when it is the root, when it is locked, or when a folder
 * above it is locked.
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
      {
        throw new ArgumentNullException("folder");
      }

      var policies = new List<string>();
      var result = new FolderConversionPoliciesResult();

      //Folder cannot be root
      if (folder.Parent == null)
      {
        policies.Add("Operation cannot be applied to root folder");
      }
      //Folder cannot be locked
      if (folder.IsLocked)
      {
        policies.Add("The current folder [" + folder.Name + "] is locked");
      }

      //Parent cannot be locked
      var ft = new FolderTraverser();
      // Looks for the first folder above this one that is locked; its trimmed name is used in the
      // message.
      var antecedent = ft.FirstOrDefaultAntecedent(folder.Parent, f => f.IsLocked);
      if (antecedent != null)
      {
        policies.Add("The parent folder [" + antecedent.Name.Trim() + "] is locked.");
      }

      result.PolicyViolations = policies.AsReadOnly();
      // IsNoViolations is true only when the list of violations is empty.
      result.IsNoViolations = !result.PolicyViolations.Any();
      return result;
    }
  }

}
