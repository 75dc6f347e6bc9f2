using System;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// analyzes the complexity of a device folder (all children are presets) to deduce commands required to convert it to a normal folder
    /// </summary>
    public interface IToNormalFolderPolicyProvider
    {
        /// <summary>
        /// Works out the commands needed to turn a device folder, whose children are all presets,
        /// back into a normal folder.
        /// </summary>
        FolderConversionPoliciesResult Parse(Folder folder,Int32 maxAllowed);
    }
}
