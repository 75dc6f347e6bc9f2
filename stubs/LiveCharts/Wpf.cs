// Stand-in for LiveCharts.Wpf 0.9 (not served by NuGet here): holds the series and axis settings, draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>The axes of one chart direction; series refer to them by index.</summary>
    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    /// <summary>Grid lines drawn across the chart for an axis.</summary>
    public class Separator : FrameworkElement
    {
    }

    /// <summary>Settings of one chart axis.</summary>
    public class Axis : FrameworkElement
    {
        /// <summary>
        /// Title and the other axis properties register no change callback here, so setting one
        /// only stores the value and nothing is redrawn, whereas LiveCharts updates the chart when
        /// an axis setting changes.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Axis));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            nameof(Foreground), typeof(Brush), typeof(Axis));

        /// <summary>
        /// This stub never calls the formatter, so a formatter that throws or returns odd text goes
        /// unnoticed here, while LiveCharts calls it for each axis label it draws.
        /// </summary>
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            nameof(Labels), typeof(IList<string>), typeof(Axis));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(AxisPosition), typeof(Axis), new PropertyMetadata(AxisPosition.LeftBottom));

        public static readonly DependencyProperty SeparatorProperty = DependencyProperty.Register(
            nameof(Separator), typeof(Separator), typeof(Axis));

        public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(
            nameof(ShowLabels), typeof(bool), typeof(Axis), new PropertyMetadata(true));

        public Axis()
        {
            // Each axis gets its own separator, so turning one off leaves the others alone.
            Separator = new Separator();
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        public IList<string> Labels
        {
            get => (IList<string>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        /// <summary>Lower end of the axis; NaN lets it follow the data.</summary>
        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        /// <summary>Upper end of the axis; NaN lets it follow the data.</summary>
        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public AxisPosition Position
        {
            get => (AxisPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public Separator Separator
        {
            get => (Separator)GetValue(SeparatorProperty);
            set => SetValue(SeparatorProperty, value);
        }

        public bool ShowLabels
        {
            get => (bool)GetValue(ShowLabelsProperty);
            set => SetValue(ShowLabelsProperty, value);
        }
    }

    /// <summary>Common settings of every series kind.</summary>
    public abstract class Series : FrameworkElement, ISeries
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Series));

        /// <summary>
        /// Nothing in this stub listens to the values or to their collection changes, so adding or
        /// changing points redraws nothing, unlike LiveCharts, which redraws the series when its
        /// values change.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values), typeof(IChartValues), typeof(Series));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(Series));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(Series));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(Series));

        /// <summary>
        /// This stub never calls it, while LiveCharts calls it to build the text shown for a point.
        /// </summary>
        public static readonly DependencyProperty LabelPointProperty = DependencyProperty.Register(
            nameof(LabelPoint), typeof(Func<ChartPoint, string>), typeof(Series));

        public static readonly DependencyProperty ScalesYAtProperty = DependencyProperty.Register(
            nameof(ScalesYAt), typeof(int), typeof(Series));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IChartValues Values
        {
            get => (IChartValues)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>Text shown for a point, e.g. in a tooltip.</summary>
        public Func<ChartPoint, string> LabelPoint
        {
            get => (Func<ChartPoint, string>)GetValue(LabelPointProperty);
            set => SetValue(LabelPointProperty, value);
        }

        public int ScalesYAt
        {
            get => (int)GetValue(ScalesYAtProperty);
            set => SetValue(ScalesYAtProperty, value);
        }
    }

    /// <summary>Points joined by a line.</summary>
    public class LineSeries : Series
    {
        public static readonly DependencyProperty LineSmoothnessProperty = DependencyProperty.Register(
            nameof(LineSmoothness), typeof(double), typeof(LineSeries));

        public static readonly DependencyProperty PointGeometryProperty = DependencyProperty.Register(
            nameof(PointGeometry), typeof(Geometry), typeof(LineSeries));

        /// <summary>0 draws straight segments, 1 the smoothest curve.</summary>
        public double LineSmoothness
        {
            get => (double)GetValue(LineSmoothnessProperty);
            set => SetValue(LineSmoothnessProperty, value);
        }

        /// <summary>Marker drawn at each point; null draws none.</summary>
        public Geometry PointGeometry
        {
            get => (Geometry)GetValue(PointGeometryProperty);
            set => SetValue(PointGeometryProperty, value);
        }
    }

    /// <summary>One column per point.</summary>
    public class ColumnSeries : Series
    {
        public static readonly DependencyProperty ColumnPaddingProperty = DependencyProperty.Register(
            nameof(ColumnPadding), typeof(double), typeof(ColumnSeries));

        public static readonly DependencyProperty MaxColumnWidthProperty = DependencyProperty.Register(
            nameof(MaxColumnWidth), typeof(double), typeof(ColumnSeries), new PropertyMetadata(double.PositiveInfinity));

        public double ColumnPadding
        {
            get => (double)GetValue(ColumnPaddingProperty);
            set => SetValue(ColumnPaddingProperty, value);
        }

        public double MaxColumnWidth
        {
            get => (double)GetValue(MaxColumnWidthProperty);
            set => SetValue(MaxColumnWidthProperty, value);
        }
    }
}
