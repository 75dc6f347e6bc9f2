/*
 * Event data reporting synchronisation progress as a whole percentage; the debugger shows it as
 * Progress: N%.
 */
using System;
using System.Diagnostics;

namespace Daltetia.IO
{
    [DebuggerDisplay("Progress: {Percentage}%")]
    public sealed class SyncProgressChangedEventArgs : EventArgs
    {
        public int Percentage { get; }

        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        public SyncProgressChangedEventArgs(int percentage)
        {
            Percentage = percentage;
        }
    }
}
