/*
 * Event data carrying the output DSP model that was removed.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public sealed class OuputDspRemovedEventArgs : EventArgs
    {
        public IOutputDspModel OutputDsp { get; set; }
    }
}
