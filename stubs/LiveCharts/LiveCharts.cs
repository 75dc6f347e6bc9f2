// Stand-in for LiveCharts 0.9 (not served by NuGet here): holds the chart data, draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LiveCharts
{
    /// <summary>The values a series plots.</summary>
    public interface IChartValues : IList, INotifyCollectionChanged
    {
    }

    /// <summary>Observable list of the points of one series.</summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    /// <summary>What every series shows to the chart: its title, its values and the y axis it is drawn against.</summary>
    public interface ISeries
    {
        string Title { get; set; }

        IChartValues Values { get; set; }

        /// <summary>Index of the y axis, in the chart's axes collection, that this series uses.</summary>
        int ScalesYAt { get; set; }
    }

    /// <summary>The series shown by one chart.</summary>
    public class SeriesCollection : ObservableCollection<ISeries>
    {
    }

    /// <summary>One plotted point, as handed to label formatters.</summary>
    public class ChartPoint
    {
        public ChartPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    /// <summary>Side of the chart an axis is placed on.</summary>
    public enum AxisPosition
    {
        LeftBottom,
        RightTop
    }
}
