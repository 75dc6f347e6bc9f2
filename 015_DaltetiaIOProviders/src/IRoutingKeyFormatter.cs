/*
 * Declares string formatting for entities and for binary and scalar message arguments, one
 * overload each.
 */
namespace Daltetia.IO.Providers
{
    using Daltetia.Data;

    internal interface IRoutingKeyFormatter
    {
        string Format(EntityBase entity);

        string Format(GarsanixBinaryMessageEventArgs message);

        string Format(GarsanixScalarMessageEventArgs message);
    }
}
