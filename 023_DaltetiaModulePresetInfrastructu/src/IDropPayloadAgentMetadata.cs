/*
 * Describes a drop payload agent by source type, destination type and the drag-drop effect it
 * handles.
 */
using System;
using System.Windows;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IDropPayloadAgentMetadata
    {
        Type SourceType { get; }
        Type DestinationType { get; }
        DragDropEffects Action { get; }
    }
}
