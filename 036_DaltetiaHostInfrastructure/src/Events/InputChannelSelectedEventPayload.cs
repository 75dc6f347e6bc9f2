/*
 * Event payload that pairs a drive module with a graph view; a default struct's View is Current,
 * since that member is zero.
 */
using System.Diagnostics.Contracts;
using Daltetia.Host.Infrastructure.ViewModel;

namespace Daltetia.Host.Infrastructure.Events
{
    public struct InputChannelSelectedEventPayload {
        public DriveModule Module;
        public GraphView View;
    }
}
