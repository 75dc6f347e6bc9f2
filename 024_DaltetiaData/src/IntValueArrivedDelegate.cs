/*
 * Callback that receives a raw short value together with its converted integer.
 */
namespace Daltetia.Data
{
   internal delegate void IntValueArrivedDelegate(short garsanixValue, int value);
}
