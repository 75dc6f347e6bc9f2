/*
 * Event data for network changes that signals the change but carries no values.
 */
using System;

namespace Daltetia.IO
{
    public sealed class NetworkStateChangedEventArgs : EventArgs
    {
        public NetworkStateChangedEventArgs()
        {
        }
    }
}
