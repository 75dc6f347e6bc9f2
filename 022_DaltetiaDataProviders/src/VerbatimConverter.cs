using System;
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export("verbatim.converter", typeof(IGarsanixValueToDoubleConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class VerbatimConverter : IGarsanixValueToDoubleConverter
    {
        int _min;
        private int _max;
        private bool _isValidRange;

        public int GarsanixMin { get => _min; set { _min = value; CheckRange(); } }
        public int GarsanixMax { get => _max; set { _max = value; CheckRange(); } }

        private void CheckRange()
        {
            _isValidRange = _min < _max;
        }

        /// <summary>
        /// Requires GarsanixMin below GarsanixMax, and both default to zero, which throws. Values pass
        /// through unchanged and are never clamped to the range.
        /// </summary>
        public double Convert(short value)
        {
            if (!_isValidRange)
                throw new InvalidOperationException(string.Format(Daltetia.Data.Providers.Properties.Resources.ExceptionMessage6, nameof(GarsanixMin), nameof(GarsanixMax)));

            return value;
        }
    }
}
