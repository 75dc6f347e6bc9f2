/*
 * Event data for a group rename: the group number with the old and new names.
 */
using System;

namespace Daltetia.Host.Infrastructure.Providers
{
  public sealed class GroupNameChangedEventArgs : EventArgs
  {
    public int GroupNumber { get; internal set; }

    public string OldName { get; internal set; }

    public string NewName { get; internal set; }

    public GroupNameChangedEventArgs()
    {
    }
  }
}
