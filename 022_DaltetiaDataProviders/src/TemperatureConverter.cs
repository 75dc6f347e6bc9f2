using System;
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export("temperature.converter", typeof(IGarsanixValueToDoubleConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class TemperatureConverter : IGarsanixValueToDoubleConverter
    {
        private void CheckRange()
        {
            _isValidRange = _min < _max;
        }

        int _min;
        private int _max;
        private bool _isValidRange;

        public int GarsanixMin { get => _min; set { _min = value; CheckRange(); } }
        public int GarsanixMax { get => _max; set { _max = value; CheckRange(); } }

        /// <summary>
        /// GarsanixMin must be set below GarsanixMax first, and both default to zero, which throws. A
        /// value in range is divided by 200, so 5000 becomes 25.0.
        /// </summary>
        public double Convert(short value)
        {
            if (!_isValidRange)
                throw new InvalidOperationException("Invalid Garsanix range. GarsanixMin is not less than GarsanixMax");

            if (value > _max)
                return _max / 200d;
            if (value < _min)
                return _min / 200d;
            return value / 200d;
        }
    }
}
