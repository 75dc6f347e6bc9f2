using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// What we will be using to select the paste implementation
    /// </summary>
    public interface IEqPastePolicyAttributeMetaData 
    {
        /// <summary>
        /// A paste implementation is chosen by pairing the clipboard data type with the target
        /// type.
        /// </summary>
        Type ClipboardDataObjectType { get; }

        Type TargetType { get; }
    }
}
