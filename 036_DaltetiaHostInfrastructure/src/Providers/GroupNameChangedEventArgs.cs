/*
 * Carries a group's number with its name before and after a rename.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupNameChangedEventArgs : EventArgs
    {
        public int GroupNumber { get; internal set; }

        public string OldName { get; internal set; }

        public string NewName { get; internal set; }
    }
}
