/*
 * Describes a paste policy by its clipboard object type and target type.
 */
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    public interface IEqPastePolicyAttributeMetaData
    {
        Type ClipboardDataObjectType { get; }
        Type TargetType { get; }
    }
}
