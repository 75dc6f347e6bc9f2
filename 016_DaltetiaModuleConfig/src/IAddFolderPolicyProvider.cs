/*
 * Turns a Folder into an AddFolderPoliciesResult through one Parse call.
 */
namespace Daltetia.ModuleConfig
{
    public interface IAddFolderPolicyProvider
    {
        AddFolderPoliciesResult Parse(Folder folder);
    }
}
