/*
 * Lets a chart element be updated from a point or from a frequency and gain pair.
 */
using Daltetia.Math;
using System.ComponentModel.Composition;
using System.Windows;

namespace Daltetia.Tune.Charting.Curves
{
	internal interface IChartUpdatable
	{
	    void Update(Point point);
	    void Update(double frequency, double gain);
	}
}
