/*
 * Carries a group's number with its colour, as strings, before and after a change.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupColorChangedEventArgs : EventArgs
    {
        public int GroupNumber { get; internal set; }

        public string OldColor { get; internal set; }

        public string NewColor { get; internal set; }
    }
}
