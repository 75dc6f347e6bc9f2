/*
 * Contract that raises events as authentication is granted or lost.
 */
namespace Daltetia.IO.Providers
{
    using System;

    interface IOemAuthentication
    {
        event EventHandler Authenticated;
        event EventHandler Unauthenticated;
        void ObservePassword();
    }
}
