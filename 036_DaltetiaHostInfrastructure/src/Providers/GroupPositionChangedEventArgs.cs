/*
 * Carries a group's number with its WPF position point before and after a move.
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
    }
}
