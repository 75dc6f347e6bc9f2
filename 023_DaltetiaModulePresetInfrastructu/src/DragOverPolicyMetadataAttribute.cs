using System;
using System.ComponentModel.Composition;

namespace Daltetia.ModulePreset.Infrastructure
{
    /// <summary>
    /// Export metadata of an IDragOverPolicyProvider: the dragged item type and the type of the
    /// item it hovers over.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DragOverPolicyMetadataAttribute : Attribute, IDragOverPolicyMetadata
    {
        public DragOverPolicyMetadataAttribute(Type sourceType, Type destinationType)
        {
            SourceType = sourceType;
            DestinationType = destinationType;
        }

        public Type SourceType { get; }
        public Type DestinationType { get; }
    }
}
