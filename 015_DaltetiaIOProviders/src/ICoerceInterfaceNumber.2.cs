/*
 * Contract for forcing a new interface number onto an object.
 */
namespace Daltetia.IO.Providers
{
    interface ICoerceInterfaceNumber
    {
        void Coerce(int newInterfaceNumber);
    }
}
