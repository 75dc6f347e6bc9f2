using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.ModulePreset.Infrastructure
{
    /// <summary>
    /// Export metadata of an IDropPayloadAgentProvider: the dropped item type, the drop target
    /// type and the drag effect it applies.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DropPayloadAgentProviderMetadataAttribute : Attribute, IDropPayloadAgentMetadata
    {
        public DropPayloadAgentProviderMetadataAttribute(Type sourceType, Type destinationType, DragDropEffects action)
        {
            SourceType = sourceType;
            DestinationType = destinationType;
            Action = action;
        }

        public Type SourceType { get; }
        public Type DestinationType { get; }
        public DragDropEffects Action { get; }
    }
}
