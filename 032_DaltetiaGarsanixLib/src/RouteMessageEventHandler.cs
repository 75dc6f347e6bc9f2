/*
 * Handler taking a sender and RouteMessageEventArgs; MethodEventHandler has the same signature but
 * is a separate delegate type.
 */
namespace Daltetia.GarsanixLib
{
    public delegate void RouteMessageEventHandler(object sender, RouteMessageEventArgs e);
}
