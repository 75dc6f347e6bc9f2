/*
 * Event data pairing a fallback device with its required and actual interface numbers, settable
 * only inside this assembly.
 */
using System;

namespace Daltetia.IO
{
    public sealed class NewFallbackDeviceFoundEventArgs : EventArgs
    {
        public int RequiredInterfaceNo { get; internal set; }

        public int ActualInterfaceNo { get; internal set; }

        public IDevice Device { get; internal set; }
    }
}
