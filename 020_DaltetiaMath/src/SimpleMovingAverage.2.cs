/*
 * Keeps the most recent size values and returns their mean after each addition.
 */
using System;
namespace Daltetia.Math
{
    public sealed class SimpleMovingAverage
    {
        private readonly double[] _dataArray;
        private readonly double[] _temparray;
        private readonly int _iSize;
        private int _index;
        public SimpleMovingAverage(int size)
        {
            _iSize = size;
            _dataArray = new double[_iSize];
            _temparray = new double[_iSize];
        }
        public double Addvalue(int value)
        {
            // Until size values have arrived, slots fill in order. After that each addition shifts
            // all values left one place through _temparray and writes the newest value last.
            if (_index < _iSize)
            {
                _dataArray[_index] = value;
                _index++;
            }
            else
            {
                _dataArray.CopyTo(_temparray, 0);
                for (int i = 0; i < _iSize - 1; i++)
                    _dataArray[i] = _temparray[i + 1];
                _dataArray[_iSize - 1] = value;
            }
            return GetAverage();
        }
        public double GetAverage()
        {
            double sum = 0;
            for (int i = 0; i < _iSize; i++)
                sum += _dataArray[i];
            // Always divides by the full size, so unfilled slots count as zeros: size 4 after a
            // single value 8 averages 2.
            return sum/_iSize;
        }
        public int Size
        {
            get
            {
                return _iSize;
            }
        }
    }
}
