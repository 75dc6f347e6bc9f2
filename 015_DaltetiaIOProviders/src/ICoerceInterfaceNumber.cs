/*
 * Declares one operation that forces an implementer to a given interface number.
 */
namespace Daltetia.IO.Providers
{
    interface ICoerceInterfaceNumber
    {
        void Coerce(int newInterfaceNumber);
    }
}
