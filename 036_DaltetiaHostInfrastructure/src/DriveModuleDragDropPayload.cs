/*
 * Drag-and-drop payloads for a drive module, with its logical and actual names and its output
 * channels, and for a single output channel title.
 */
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure
{
    public sealed class DriveModuleDragDropPayload
    {
        public string LogicalName { get; set; }
        public string ActualName { get; set; }
        public List<OutputChannelDragDropPayload> Outputs { get; set; }
        /// <summary>
        /// Module is fixed by the constructor. The other properties stay settable after creation.
        /// </summary>
        public DriveModule Module { get; }

        public DriveModuleDragDropPayload(DriveModule module)
        {
            Module = module;
        }
    }

    public sealed class OutputChannelDragDropPayload
    {
        public string Title { get; set; }
        public string ChannelName { get; set; }
    }
}
