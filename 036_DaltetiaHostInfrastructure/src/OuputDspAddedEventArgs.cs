/*
 * Event arguments that carry the output DSP channel just added to a route.
 */
using System;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure
{
    public sealed class OuputDspAddedEventArgs : EventArgs
    {
        public IOutputDspModel OutputDsp { get; set; }
    }
}
