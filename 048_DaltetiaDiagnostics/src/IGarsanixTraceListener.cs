/*
 * Contract for listeners that are handed each bus message with its device info, and that can be
 * stopped.
 */
namespace Daltetia.Diagnostics
{
    using Daltetia.IO;
    using Daltetia.GarsanixLib;

    public interface IGarsanixTraceListener
    {
        void Recieved(IDeviceInfo device, sMsg message);
        void Stop();
    }
}
