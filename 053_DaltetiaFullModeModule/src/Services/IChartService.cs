using System;
using System.Collections.Generic;
using System.Windows.Media;
using Daltetia.Data;
using LiveCharts;

#nullable disable

namespace Daltetia.FullMode.Module.Services
{
    /// <summary>
    /// Service for creating and managing chart visualizations
    /// </summary>
    public interface IChartService
    {
        /// <summary>
        /// Creates a SeriesCollection for a specific entity type
        /// </summary>
        SeriesCollection CreateChartSeries<TEntity>(
            string title, 
            Color color, 
            int garsanixMin, 
            int garsanixMax, 
            double displayMin, 
            double displayMax,
            List<ITimeSeriesItem> timeSeries) where TEntity : EntityBase;

        /// <summary>
        /// Creates a SeriesCollection with a custom formatter
        /// </summary>
        SeriesCollection CreateChartSeriesWithFormatter<TEntity>(
            string title, 
            Color color, 
            int garsanixMin, 
            int garsanixMax, 
            double displayMin, 
            double displayMax,
            List<ITimeSeriesItem> timeSeries,
            Func<double, string> formatter) where TEntity : EntityBase;

        /// <summary>
        /// Creates common time axis labels from time series data
        /// </summary>
        string[] CreateTimeAxisLabels(List<ITimeSeriesItem> timeSeries);
    }
}
