/*
 * Event data for a fallback device that pairs the required and actual interface numbers; its
 * properties can be set only within this assembly.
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
