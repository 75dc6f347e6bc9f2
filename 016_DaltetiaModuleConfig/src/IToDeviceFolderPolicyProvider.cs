using System;
using System.Linq;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// analyzes the complexity of a preset folder (more than just devicemoduleinfo children (a seperate flood dating back to pre-sleep and pre-study)
    /// and prepares it to be converted, the result of the analysis containing info neccesary for its execution (sibling presets to move to subfolder, specific
    /// commands for every defined custom command, lock unlock policy where customer can have files in the tree they are not allowed to see (typically 
    /// from device to deliver to new partner) ordered like xmatch into unlocked, locked or mixed)
    /// </summary>
    public interface IToDeviceFolderPolicyProvider
    {
        /// <summary>
        /// Works out the policies needed to turn an ordinary folder into a device folder, such as
        /// sibling presets to move into a subfolder and the locked or unlocked grouping; maxAllowed
        /// is the device slot limit.
        /// </summary>
        FolderConversionPoliciesResult Parse(Folder folder,Int32 maxAllowed);
    }
}
