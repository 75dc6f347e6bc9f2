/*
 * Keeps the most recent values in a fixed-size window and returns their mean after each addition.
 * Values fill the array in order until it is full; after that each addition shifts out the oldest
 * one.
 */
namespace Daltetia.Math
{
    public sealed class SimpleMovingAverage
    {
        readonly double[] _dataArray;
        readonly double[] _temparray;
        readonly int _iSize;
        private int _index;

        public SimpleMovingAverage(int size)
        {
            this._iSize = size;
            this._dataArray = new double[this._iSize];
            this._temparray = new double[this._iSize];
        }

        public double Addvalue(int value)
        {
            if (_index < _iSize)
            {
                _dataArray[_index] = value;
                _index++;
            }
            else
            {
                // The snapshot allows every entry to move one place towards the start, dropping
                // index 0, the oldest value.
                this._dataArray.CopyTo(this._temparray, 0);
                for (int i = 0; i < this._iSize - 1; i++)
                {
                    this._dataArray[i] = this._temparray[i + 1];
                }
                this._dataArray[this._iSize - 1] = value;
            }
            return GetAverage();
        }

        public double GetAverage()
        {
            double rtnvalue = 0;
            for (int i = 0; i < this._iSize; i++)
            {
                rtnvalue += this._dataArray[i];
            }
            // Divides by the full window size even while it is filling, so with size 4 a single
            // value of 8 gives an average of 2.
            return rtnvalue / this._iSize;
        }

        public int Size { get { return _iSize; } }
    }
}
