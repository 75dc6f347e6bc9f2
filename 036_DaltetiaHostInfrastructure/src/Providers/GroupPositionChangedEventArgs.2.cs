/*
 * Event data for a group being moved, holding the group number and its old and new WPF points.
 */
using System;
using System.Windows;

namespace Daltetia.Host.Infrastructure.Providers
{
  public sealed class GroupPositionChangedEventArgs : EventArgs
  {
    public int GroupNumber { get; internal set; }

    public Point OldPosition { get; internal set; }

    public Point NewPosition { get; internal set; }

    public GroupPositionChangedEventArgs()
    {
    }
  }
}
