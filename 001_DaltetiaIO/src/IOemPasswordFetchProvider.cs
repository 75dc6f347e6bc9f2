using System;

namespace Daltetia.IO
{
    /// <summary>
    /// Defines a provider that fetches a password from a device and propagates
    /// this password for possible placement in a password file.
    /// </summary>
    public interface IOemPasswordFetchProvider
    {
        /// <summary>
        /// The result is delivered through this event, not returned by Fetch.
        /// </summary>
        event EventHandler<OemPasswordReceivedEventArgs> PasswordReceived;

        /// <summary>
        /// A request to fetch the password of attached device
        /// </summary>
        /// <param name="connection">the device to connect</param>
        void Fetch(IConnection connection);
    }
}
