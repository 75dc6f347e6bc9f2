/*
 * Callback that receives a raw byte payload together with its string value.
 */
namespace Daltetia.Data
{
   internal delegate void StringValueArrivedDelegate(byte[] garsanixValue, string value);
}
