/*
 * Draws a set of response curves as a small WPF canvas chart, mapping between pixel positions and
 * a log-frequency and magnitude range taken from a style object. Setting Curves hooks the
 * collection and SizeChanged, gives each curve a pair of coordinate converters, and redraws.
 * Setting ChartStyle copies the axis ranges into private fields and redraws when any of them
 * changed. Redraw asks each curve to normalize itself and then hosts its Curve element as a child.
 * The converter lambdas read the range fields and the current ActualWidth and ActualHeight each
 * time they run, so later style or size changes apply without registering again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Daltetia.Tune.Charting.Curves;
using Point = System.Windows.Point;

namespace Daltetia.Tune.Charting
{
    [DebuggerDisplay("{DebugName}")]
    public sealed class EqGraphThumbnailChart : Canvas
    {
        /// <summary>
        /// Each change runs OnCurvesChanged, which rewires the handlers and redraws.
        /// </summary>
        public static readonly DependencyProperty CurvesProperty =
            DependencyProperty.Register(
                                        "Curves",
                                        typeof (ObservableCollection<ThumbnailResponseCurveBase>),
                                        typeof (EqGraphThumbnailChart),
                                        new PropertyMetadata(null, OnCurvesChanged));

        /// <summary>
        /// Binds two-way by default; each change runs OnChartStylePropChanged to refresh the axis
        /// ranges.
        /// </summary>
        public static readonly DependencyProperty ChartStyleProperty =
            DependencyProperty.Register(
                                        "ChartStyle",
                                        typeof (ThumbnailChartStyleInfo),
                                        typeof (EqGraphThumbnailChart),
                                        new FrameworkPropertyMetadata(OnChartStylePropChanged) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Curve drawing and curves normalization restraint delegate
        /// </summary>
        /// <param name="control">Control dimension instance</param>
        /// <param name="point">Normalized by restraint delegates point</param>
        private delegate void RestraintDelegate(UserControl control, ref Point point);

        /// <summary>
        /// Axis bounds: X values are in log10 units (LogMin/LogMax), Y values in magnitude units,
        /// and all stay zero until a ChartStyle is applied.
        /// </summary>
        private double Ymin;

        private double Ymax;

        private double Xmin;

        private double Xmax;

        /// <summary>
        /// Cached spans Ymax - Ymin and Xmax - Xmin, recomputed only in OnChartStylePropChanged
        /// after the bounds themselves are updated.
        /// </summary>
        private double YMaxYminDiff;

        private double XmaxXminDiff;

        /// <summary>
        /// Set to a function returning an empty point by Init, then replaced by the clamping
        /// converter in RegisterCurveShapes.
        /// </summary>
        private Func<Point, Point> _pointToWorldSpaceConverter;

        /// <summary>
        /// First SumEqThumbnailCurve in Curves; its frequency list gives the clamp bounds for the
        /// world-space converter.
        /// </summary>
        private SumEqThumbnailCurve _sumCurve;

        /// <summary>
        /// Makes Init run once; UnloadChart clears it so Init can run again.
        /// </summary>
        private bool _isInitialised;

        private readonly string _name;
        /// <summary>
        /// Shared by all instances and incremented per construction, so each chart gets its own
        /// numbered name.
        /// </summary>
        private static int _instanceCounter;

        public EqGraphThumbnailChart()
        {
            Background = Brushes.Transparent;
            VerticalAlignment = VerticalAlignment.Stretch;
            _name = string.Format("EqThumbChart{0}", ++_instanceCounter);
            // The name is shown as a tooltip only with a debugger attached or in a debug-mode
            // session.
            if (Debugger.IsAttached || Session.CurrentSessionConfiguration.IsDebugMode)
            {
                ToolTip = _name;
            }
            Init(this);
            // Unloading removes every child; the next Loaded event adds the curves back through
            // Redraw.
            Loaded += delegate { Redraw(); };
            Unloaded += delegate { ClearChildren(); };
        }

        /// <summary>
        /// Shown by the DebuggerDisplay attribute, for example "EqThumbChart3 2 curve(s)".
        /// </summary>
        private string DebugName
        {
            get
            {
                int curveCount = Curves == null ? 0 : Curves.Count;
                return string.Format("{0} {1} curve(s)", _name, curveCount);
            }
        }

        /// <summary>
        /// Detaches everything tied to the old collection, then attaches the new one, registers its
        /// curves and redraws if it has any.
        /// </summary>
        private static void OnCurvesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var graph = (EqGraphThumbnailChart)d;

            graph.Init(graph);

            if (e.OldValue != null)
            {
                var oldCollection = (ObservableCollection<ThumbnailResponseCurveBase>)e.OldValue;
                oldCollection.CollectionChanged -= graph.Graphs_CollectionChanged;
                graph.SizeChanged -= graph.AssociatedObject_SizeChanged;
                graph.UnregisterCurveShapes();
            }

            if (e.NewValue != null)
            {
                // Handlers are removed before being added again at the end, so repeated changes do
                // not stack duplicate subscriptions.
                graph.SizeChanged -= graph.AssociatedObject_SizeChanged;
                graph.Curves.CollectionChanged -= graph.Graphs_CollectionChanged;

                if (graph.Curves != null)
                {
                    graph.ClearChildren();
                }

                graph.Curves = (ObservableCollection<ThumbnailResponseCurveBase>)e.NewValue;

                // An empty collection gets no registration or drawing until an Add notification
                // arrives.
                if (graph.Curves.Any())
                {
                    graph.RegisterCurveShapes();
                    graph.Redraw();
                }

                graph.Curves.CollectionChanged += graph.Graphs_CollectionChanged;
                graph.SizeChanged += graph.AssociatedObject_SizeChanged;
            }

            // Setting Curves to null drops the old hooks, every drawn child and the sum curve.
            if (e.NewValue == null && e.OldValue != null)
            {
                ((ObservableCollection<ThumbnailResponseCurveBase>)e.OldValue).CollectionChanged -= graph.Graphs_CollectionChanged;
                graph.SizeChanged -= graph.AssociatedObject_SizeChanged;
                graph.ClearChildren();
                graph.UnregisterCurveShapes();
                graph.Curves = null;
            }
        }

        internal void UnregisterCurveShapes()
        {
            _sumCurve = null;
        }

        /// <summary>
        /// Reads the FrequencyResponse of the first SumEqThumbnailCurve directly, so Curves must
        /// contain one. Its first and last frequencies bound the world-space converter, and every
        /// curve then receives a denormalize/normalize pair built over the shared range fields.
        /// </summary>
        internal void RegisterCurveShapes()
        {
            _sumCurve = Curves.OfType<SumEqThumbnailCurve>().FirstOrDefault();
            
            var frequencies = _sumCurve.FrequencyResponse.GetList();
            var maxFreq = frequencies.Last().Frequency;
            var minFreq = frequencies.First().Frequency;

            _pointToWorldSpaceConverter = p =>
            {
                // Pixel X to frequency: with Xmin 1, span 3.3 and width 200, p.X 100 gives 10^(1 +
                // 1.65) ≈ 447, then clamped to the sum curve's frequency range.
                var frequency = System.Math.Pow(10, Xmin + p.X * XmaxXminDiff / ActualWidth);
                if (frequency <= minFreq)
                {
                    frequency = minFreq;
                }
                if (frequency >= maxFreq)
                {
                    frequency = maxFreq;
                }
                // WPF Y grows downward, so the pixel offset is taken from the bottom edge; the
                // result is clamped to -15..15, the same values as the EqLimits response bounds.
                var response = (ActualHeight - p.Y) / ActualHeight * YMaxYminDiff + Ymin;
                if (response <= -15)
                {
                    response = -15;
                }
                if (response >= 15)
                {
                    response = 15;
                }
                return new Point { X = frequency, Y = response };
            };

            foreach (var curve in Curves)
            {
                var strokeThickness = curve.Curve.StrokeThickness;
                // Extends the canvas by the stroke thickness above and below; the loop sets it for
                // each curve, so the last curve's thickness remains.
                Margin = new Thickness(0, -strokeThickness, 0, -strokeThickness);

                // Value to pixel: with Xmin 1, span 3.3, width 200, x 2.65 gives 100; with Ymin
                // -15, span 30, height 60, y 0 gives 60 - 30 = 30.
                Func<double, double, Point> denormalize = (x, y) => new Point
                {
                    X = (x - Xmin) * ActualWidth / XmaxXminDiff,
                    Y = ActualHeight - (y - Ymin) * ActualHeight / YMaxYminDiff
                };

                // Inverse of denormalize, returning a real frequency via 10^x, without the
                // clamping used by the world-space converter.
                Func<Point, Point> normalize = p => new Point
                {
                    X = System.Math.Pow(10, Xmin + p.X * XmaxXminDiff / ActualWidth),
                    Y = (ActualHeight - p.Y) / ActualHeight * YMaxYminDiff + Ymin
                };

                curve.Register(denormalize, normalize);
            }
        }

        public ObservableCollection<ThumbnailResponseCurveBase> Curves
        {
            get { return (ObservableCollection<ThumbnailResponseCurveBase>)GetValue(CurvesProperty); }
            set { SetValue(CurvesProperty, value); }
        }

        /// <summary>
        /// Uses exact double comparison, so any difference at all counts as a change.
        /// </summary>
        private static void ActionIfChanged(double original, double value, Action<double> change)
        {
            if (original != value)
                change(value);
        }

        private static void OnChartStylePropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var graph = (EqGraphThumbnailChart)d;
            var style = (ThumbnailChartStyleInfo)e.NewValue;
            // A null style clears the drawing and the sum curve but keeps the last range values,
            // then rehooks SizeChanged.
            if (style == null)
            {
                graph.SizeChanged -= graph.AssociatedObject_SizeChanged;
                graph.UnregisterCurveShapes();
                graph.ClearChildren();
                graph.SizeChanged += graph.AssociatedObject_SizeChanged;
            }
            else
            {
                if (graph == null)
                    return;
                // SizeChanged is detached while the range fields are updated and attached again at
                // the end, so no redraw runs on half-updated ranges.
                graph.SizeChanged -= graph.AssociatedObject_SizeChanged;

                var altered = false;

                ActionIfChanged(graph.Xmax, style.FrequencyAxis.LogMax, v => { graph.Xmax = v; altered = true; });
                ActionIfChanged(graph.Xmin, style.FrequencyAxis.LogMin, v => { graph.Xmin = v; altered = true; });
                // The span argument reads Xmax and Xmin after the two lines above updated them;
                // for example LogMin 1 and LogMax 4.3 give 3.3.
                ActionIfChanged(graph.XmaxXminDiff, graph.Xmax - graph.Xmin, v => { graph.XmaxXminDiff = v; altered = true; });

                ActionIfChanged(graph.Ymax, style.MagnitudeAxis.Max, v => { graph.Ymax = v; altered = true; });
                ActionIfChanged(graph.Ymin, style.MagnitudeAxis.Min, v => { graph.Ymin = v; altered = true; });
                ActionIfChanged(graph.YMaxYminDiff, graph.Ymax - graph.Ymin, v => { graph.YMaxYminDiff = v; altered = true; });

                // Redraws only when a range actually changed and there are curves to draw.
                if (altered && graph.Curves != null && graph.Curves.Any())
                {
                    graph.Redraw();
                }

                graph.SizeChanged += graph.AssociatedObject_SizeChanged;
            }
        }

        public ThumbnailChartStyleInfo ChartStyle
        {
            get { return (ThumbnailChartStyleInfo)GetValue(ChartStyleProperty); }
            set { SetValue(ChartStyleProperty, value); }
        }

        /// <summary>
        /// Additions always re-register and redraw; removals do so only while curves remain, so an
        /// emptied collection keeps its current children.
        /// </summary>
        private void Graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    RegisterCurveShapes();
                    Redraw();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (Curves.Any())
                    {
                        RegisterCurveShapes();
                        Redraw();
                    }
                    break;
                // These actions leave the current drawing and registrations as they are.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Redrawing on resize lets the curves recompute positions from the new ActualWidth and
        /// ActualHeight.
        /// </summary>
        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Curves != null && Curves.Any())
            {
                Redraw();
            }
        }

        /// <summary>
        /// Rebuilds the drawing from Curves. If anything throws, details of the curve being
        /// processed are attached to the exception before it is rethrown.
        /// </summary>
        private void Redraw()
        {
            ThumbnailResponseCurveBase current = null;
            try
            {
                // Only Polyline children are removed here; children of other types stay.
                Children.OfType<System.Windows.Shapes.Polyline>().ToList().ForEach(c => Children.Remove(c));
                if (this.Curves == null)
                    return;
                lock (Children.SyncRoot)
                {
                    foreach (var curveResponse in Curves)
                    {
                        current = curveResponse;
                        curveResponse.Normalize();
                        // A WPF element can have only one parent panel, so each curve is taken out
                        // of any panel holding it before being added here.
                        var isChild = curveResponse.Curve.Parent as Panel;
                        if (isChild != null)
                        {
                            isChild.Children.Remove(curveResponse.Curve);
                        }
		                Children.Add(curveResponse.Curve);
                    }
                }
            }
            catch(Exception ex)
            {
                // Records the child count and the failing curve's identity in ex.Data; the bare
                // throw keeps the original stack trace.
                var hasCurveResponse = current != null;
                ex.Data.Add("ChildrenCount", Children.Count);
                ex.Data.Add("CurveResponseName", hasCurveResponse ? current.Name : "no info");
                ex.Data.Add("CurveResponseType", hasCurveResponse ? current.GetType().FullName : "no info");
                ex.Data.Add("CurveUid", hasCurveResponse ? current.Curve.Uid : "no info");
                ex.Data.Add("CurveTypename", hasCurveResponse ? current.Curve.GetType().Name : "no info");
                ex.Data.Add("CurveMatchPosition", hasCurveResponse ? Children.IndexOf(current.Curve).ToString() : "no info");

                throw;
            }
        }

        /// <summary>
        /// Does nothing while the chart is marked initialised. Otherwise it sets the placeholder
        /// converter and marks the chart.
        /// </summary>
        private void Init(EqGraphThumbnailChart chart)
        {
            if (chart._isInitialised)
                return;
            
            chart._pointToWorldSpaceConverter = p => new Point();
            chart.Background = chart.Background;
            chart.ClipToBounds = chart.ClipToBounds;

            chart._isInitialised = true;
        }

        private void EqGraphThumbnailChart_Unloaded(object sender, RoutedEventArgs e)
        {
            UnloadChart(this);
        }

        internal void ClearChildren()
        {
            lock (Children.SyncRoot)
            {
                Children.Clear();
            }
        }

        /// <summary>
        /// Detaches the collection and size handlers, drops the sum curve and every child, and
        /// clears the init flag so the next Curves change runs Init again.
        /// </summary>
        public static void UnloadChart(EqGraphThumbnailChart chart)
        {
            if (chart.Curves != null)
            {
                chart.Curves.CollectionChanged -= chart.Graphs_CollectionChanged;
            }
            chart.SizeChanged -= chart.AssociatedObject_SizeChanged;
            chart.UnregisterCurveShapes();
            chart.Children.Clear();
            chart.Unloaded -= chart.EqGraphThumbnailChart_Unloaded;
            chart._isInitialised = false;
        }
    }
}
