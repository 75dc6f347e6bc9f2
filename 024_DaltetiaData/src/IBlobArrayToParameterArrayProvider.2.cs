/*
 * Contract that parses a byte blob and reports the count, the indexed values and the marker
 * positions through callbacks.
 */
using System;

namespace Daltetia.Data
{
    public interface IBlobArrayToParameterArrayProvider
    {
        void Parse(byte[] blob, int markerValue, IGarsanixValueToDoubleConverter provider, Action<int> setCount,
            Action<int, double> valueFound, Action<int> markerValueFound);
    }
}
