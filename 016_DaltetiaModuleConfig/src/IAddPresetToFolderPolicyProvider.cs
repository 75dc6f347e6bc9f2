/*
 * Turns a Folder into an AddPresetPoliciesResult; same Parse shape as the folder-policy contract.
 */
namespace Daltetia.ModuleConfig
{
    public interface IAddPresetToFolderPolicyProvider
    {
        AddPresetPoliciesResult Parse(Folder folder);
    }
}
