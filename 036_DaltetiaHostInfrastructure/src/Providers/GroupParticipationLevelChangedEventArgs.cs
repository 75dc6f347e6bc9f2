/*
 * Carries a group's number with its participation level before and after a change.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
    public sealed class GroupParticipationLevelChangedEventArgs : EventArgs
    {
        public int GroupNumber { get; internal set; }

        public GroupParticipationLevel OldLevel { get; internal set; }

        public GroupParticipationLevel NewLevel { get; internal set; }
    }
}
