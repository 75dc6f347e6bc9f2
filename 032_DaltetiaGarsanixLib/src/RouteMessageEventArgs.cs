/*
 * Event data carrying one sMsg, which handlers may replace through Msg.
 */
using System;

namespace Daltetia.GarsanixLib
{
    public sealed class RouteMessageEventArgs : EventArgs
    {
        public RouteMessageEventArgs(sMsg msg)
        {
            Msg = msg;
        }


        public sMsg Msg { get; set; }
    }
}
