/*
 * Event payload naming a drive module, one of its output DSP channels, and the EQ graph view.
 */
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Events
{
    public struct OutputChannelSelectedEventPayload {
        public DriveModule Module;
        public IOutputDspModel Channel;
        public GraphView EqView;
    }
}
