/*
 * Event data carrying a password received from a device, fixed at construction.
 */
using System;

namespace Daltetia.IO
{
    public sealed class OemPasswordReceivedEventArgs : EventArgs
    {
        public string Password { get; }

        public OemPasswordReceivedEventArgs(string password)
        {
            Password = password;
        }
    }
}
