namespace Daltetia.IO.Providers
{
    using System;

    /// <summary>
    /// This interface defines a set of services relating the Oem Authentication of a system device.
    /// </summary>
    interface IOemAuthentication
    {
        event EventHandler Authenticated;

        event EventHandler Unauthenticated;

        /// <summary>
        /// Returns no result; the interface gives its outcome only through the two events above.
        /// </summary>
        void ObservePassword();
    }
}
