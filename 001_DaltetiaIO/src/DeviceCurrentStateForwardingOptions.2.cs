/*
 * Flags choosing whether input meters and output meters are forwarded.
 */
namespace Daltetia.IO
{
    public sealed class DeviceCurrentStateForwardingOptions
    {
        public bool ForwardInputMeters { get; set; }
        public bool ForwardOutputMeters { get; set; }
    }
}
