/*
 * Contract for building routing key strings from entities or messages.
 */
namespace Daltetia.IO.Providers
{
    using Daltetia.Data;

    interface IRoutingKeyFormatter
    {
        string Format(EntityBase entity);
        string Format(GarsanixBinaryMessageEventArgs message);
        string Format(GarsanixScalarMessageEventArgs message);
    }
}
