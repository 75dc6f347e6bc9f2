/*
 * Delegate for handlers that receive a sender and a RouteMessageEventArgs.
 */
namespace Daltetia.GarsanixLib
{
    public delegate void MethodEventHandler(object sender, RouteMessageEventArgs e);
}
