/*
 * Maps a raw short reading linearly onto a fraction of the GarsanixMin..GarsanixMax range. It
 * keeps the range width cached so each conversion is one subtraction and one division.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Data.Providers
{
    [Export("bar.level.converter", typeof(IGarsanixValueToDoubleConverter))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class BarLevelConverter : IGarsanixValueToDoubleConverter
    {
        /// <summary>
        /// Each setter refreshes this value, so it always equals max minus min and stays 0 until
        /// one of them is set.
        /// </summary>
        private double _denominator;
        private int _min;
        private int _max;

        public int GarsanixMin
        {
            get { return _min; }
            set
            {
                _min = value;
                ComputeDenom();
            }
        }

        public int GarsanixMax
        {
            get { return _max; }
            set
            {
                _max = value;
                ComputeDenom();
            }
        }

        private void ComputeDenom()
        {
            this._denominator = (this.GarsanixMax - this.GarsanixMin);
        }

        /// <summary>
        /// Example: min 0, max 100 and value 25 give 25/100 = 0.25. Values outside the range give
        /// results below 0 or above 1, and equal min and max leave the denominator at 0.
        /// </summary>
        public double Convert(short value)
        {
            return (value - this._min)/this._denominator;
        }
    }
}
