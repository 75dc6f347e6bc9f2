/*
 * Event data for a change of a group's participation level, holding the group number and the
 * previous and new levels.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
  public sealed class GroupParticipationLevelChangedEventArgs : EventArgs
  {
    public int GroupNumber { get; internal set; }

    public GroupParticipationLevel OldLevel { get; internal set; }

    public GroupParticipationLevel NewLevel { get; internal set; }

    public GroupParticipationLevelChangedEventArgs()
    {
    }
  }
}
