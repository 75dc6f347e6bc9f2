/*
 * Event arguments that carry the output DSP channel just removed from a route, raised by
 * DriveModule.Remove.
 */
using Prism.Events;
using Daltetia.Data;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using System;
using System.ComponentModel.Composition;

namespace Daltetia.Host.Infrastructure
{
    public sealed class OuputDspRemovedEventArgs : EventArgs
    {
        public IOutputDspModel OutputDsp { get; set; }
    }
}
