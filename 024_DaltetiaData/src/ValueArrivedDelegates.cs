namespace Daltetia.Data
{
  /// <summary>
  /// Called when an GARSANIX value has been converted into a bool
  /// </summary>
  internal delegate void BoolValueArrivedDelegate(short garsanixValue, bool value);

  /// <summary>
  /// Called when an GARSANIX value has been converted into a double
  /// </summary>
  internal delegate void DoubleValueArrivedDelegate(short garsanixValue, double value);
}
