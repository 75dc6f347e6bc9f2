/*
 * Callback that receives a raw byte payload alongside a second byte array value.
 */
namespace Daltetia.Data
{
   internal delegate void PassthruBinaryValueArrivedDelegate(byte[] garsanixValue, byte[] value);
}
