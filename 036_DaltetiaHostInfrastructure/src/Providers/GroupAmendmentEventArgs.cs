/*
 * Event data bundling a group number, device, input channel and group revision, all freely
 * settable.
 */
using Daltetia.IO;
using Daltetia.Data;
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    internal sealed class GroupAmendmentEventArgs : EventArgs
    {
        public int Group { get; set; }

        public IDevice Device { get; set; }

        public IInputChannel Channel { get; set; }

        public GroupRevision Revison { get; set; }

    }
}
