using System;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Raised by cNetNode when its connected state changes; Reason is the text the network gave for
    /// the change.
    /// </summary>
    public sealed class ConnectedChangedEventArgs : EventArgs
    {
        public ConnectedChangedEventArgs(bool connected, string reason)
        {
            Connected = connected;
            Reason = reason;
        }

        public bool Connected { get; }

        public string Reason { get; }
    }
}
