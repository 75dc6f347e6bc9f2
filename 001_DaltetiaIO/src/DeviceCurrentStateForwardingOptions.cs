/*
 * Two flags that choose whether input meters and output meters are forwarded; both default to
 * false.
 */
namespace Daltetia.IO
{
    public sealed class DeviceCurrentStateForwardingOptions
    {
        public bool ForwardInputMeters { get; set; }
        public bool ForwardOutputMeters { get; set; }
    }
}
