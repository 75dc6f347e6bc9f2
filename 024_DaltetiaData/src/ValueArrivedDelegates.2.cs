/*
 * Callback signatures delivering a raw short value with its converted bool or double.
 */
namespace Daltetia.Data
{
    internal delegate void BoolValueArrivedDelegate(short garsanixValue, bool value);

    internal delegate void DoubleValueArrivedDelegate(short garsanixValue, double value);
}
