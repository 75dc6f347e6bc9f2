/*
 * Declares a check that decides something about a given folder.
 */
namespace Daltetia.ModuleConfig;

public interface ICheckFolderImportCountPolicyProvider
{
    bool Check(Folder folder);
}
