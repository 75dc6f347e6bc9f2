/*
 * Holds a decade index together with an integer frequency in two public fields.
 */
using System.Windows;
using System.Windows.Controls;
using Daltetia.Math;

namespace Daltetia.Tune.Charting.Providers
{
    internal struct DecadeFrequencyItem
    {
        public int Decade;
        public int DecadeFrequency;
    }
}
