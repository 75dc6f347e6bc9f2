/*
 * Event data carrying sync progress as an integer percentage, which the debugger shows as, for
 * example, "Progress: 40%".
 */
using System;
using System.Diagnostics;

namespace Daltetia.IO
{
    [DebuggerDisplay("Progress: {Percentage}%")]
    public sealed class SyncProgressChangedEventArgs : EventArgs
    {
        public int Percentage { get; }

        public SyncProgressChangedEventArgs(int percentage)
        {
            Percentage = percentage;
        }
    }
}
