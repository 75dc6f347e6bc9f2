using System;

namespace Daltetia.Data
{
  /// <summary>
  /// Implements how the supplied blob should be decoded into an array of values
  /// </summary>
  /// <remarks>
  /// The array of values may need to be correlated with markers relating to the index of the values
  /// e.g. where frequency response is sparse
  /// </remarks>
  public interface IBlobArrayToParameterArrayProvider
  {
    /// <summary>
    /// Called to decode the specific blob payload
    /// </summary>
    /// <param name="blob">A copy of the payload</param>
    /// <param name="markerValue">Used for events that wish to notify the caller that the blob contains values associated with a discrete index</param>
    /// <param name="provider">Used for conversion of the scalar D2U_4 into a double</param>
    /// <param name="setCount">The callback to be invoked on entering the decode method</param>
    /// <param name="valueFound">The callback to be invoked on each time a scalar value is converted</param>
    /// <param name="markerValueFound">The callback to be invoked on detecting encountering a supplied value matching <paramref name="markerValue"/></param>
    void Parse(byte[] blob, int markerValue, IGarsanixValueToDoubleConverter provider, Action<int> setCount,
      Action<int, double> valueFound, Action<int> markerValueFound);
  }
}
