/*
 * Event data carrying a received OEM password string, set only at construction.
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
