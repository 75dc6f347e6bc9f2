/*
 * Holds one axis origin plus its major and minor tick positions, fixed once built. The internal
 * constructor copies both input sequences into read-only lists, and Clone builds a new instance
 * from fresh copies.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.Tune.Charting
{
    public sealed class AxisTickPoints : ICloneable
    {
        private readonly ReadOnlyCollection<double> _majorPoints;
        private readonly ReadOnlyCollection<double> _minorPoints;
        private readonly double _origin;

        public ReadOnlyCollection<double> MajorPoints => _majorPoints;
        public ReadOnlyCollection<double> MinorPoints => _minorPoints;
        public double Origin => _origin;

        public object Clone()
        {
            // Each ToList makes a new list, so the clone shares no list storage with this
            // instance.
            return new AxisTickPoints(_origin, _majorPoints.ToList(), _minorPoints.ToList());
        }

        internal AxisTickPoints(double origin, IEnumerable<double> majorPoints, IEnumerable<double> minorPoints)
        {
            _majorPoints = new ReadOnlyCollection<double>(majorPoints.ToList());
            _minorPoints = new ReadOnlyCollection<double>(minorPoints.ToList());
            _origin = origin;
        }
    }
}
