/*
 * Draws an equaliser response chart on a WPF Canvas: graph paper made of grid lines and axis
 * labels, the curves of the bound Curves collection, a label for each curve, and one drag handle
 * per curve kind that moves a curve's frequency and gain with the mouse. Screen and world space
 * are linked by NormalizePoint and by the converter built in RegisterCurveShapes, both driven by
 * axis bounds copied from ChartStyle and by the scale constants C1, C2 and C3. Setting Curves
 * creates the handles and hooks curve events, setting ChartStyle fixes the bounds, and Redraw
 * rebuilds every child element. A drag runs a per-handle mouse-down action, then the move handler
 * with its restraint, then the curve's Update, whose change events reposition the labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Daltetia.Graphing.Services;
using Daltetia.Math;
using Daltetia.Session;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Daltetia.Styles;

namespace Daltetia.Tune.Charting
{
    using Math = System.Math;

    /// <summary>
    /// The debugger shows the private DebugName, which is the per-instance name plus the current
    /// curve count.
    /// </summary>
    [DebuggerDisplay("{DebugName}")]
    public sealed class EqGraphChart : Canvas
    {
        /// <summary>
        /// Only this class holds the key, so callers can read or bind Gain but only
        /// AssociatedObject_MouseMove writes it. The NaN default is what a binding sees until the
        /// pointer first moves over the chart.
        /// </summary>
        private static readonly DependencyPropertyKey GainPropertyKey = DependencyProperty.RegisterReadOnly("Gain", typeof(double),
            typeof(EqGraphChart), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty GainProperty = GainPropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only like Gain. It holds the frequency in Hz under the pointer, already clamped by
        /// the world-space converter, and stays NaN until the first mouse move.
        /// </summary>
        private static readonly DependencyPropertyKey FrequencyPropertyKey = DependencyProperty.RegisterReadOnly("Frequency", typeof(double),
            typeof(EqGraphChart), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty FrequencyProperty = FrequencyPropertyKey.DependencyProperty;

        /// <summary>
        /// Assigning a new collection runs OnCurvesChanged, which builds the drag handles and hooks
        /// every curve. Items added later arrive through Graphs_CollectionChanged instead.
        /// </summary>
        public static readonly DependencyProperty CurvesProperty = DependencyProperty.Register("Curves",
            typeof(ObservableCollection<ResponseCurveBase>), typeof(EqGraphChart),
            new PropertyMetadata(null, OnCurvesChanged));

        /// <summary>
        /// Binds two-way by default, so a binding declared without a mode still flows both ways.
        /// OnChartStylePropChanged copies the axis bounds out of each new style and redraws when
        /// any of them changed.
        /// </summary>
        public static readonly DependencyProperty ChartStyleProperty = DependencyProperty.Register("ChartStyle",
            typeof(ChartStyleInfo), typeof(EqGraphChart), new FrameworkPropertyMetadata(OnChartStylePropChanged)
            {
                BindsTwoWayByDefault = true,
            });

        /// <summary>
        /// Inner canvas that holds grid lines, curves, curve labels and drag handles. Init adds it
        /// first, so it is child 0 of this control, and Redraw relies on that when it trims the
        /// text children from index 1.
        /// </summary>
        private Canvas _chartCanvas;
        /// <summary>
        /// Axis bounds in world units: X is log10 of the frequency and Y is the gain. They are
        /// copied from ChartStyle, and while Xmin and Xmax are both 0 the graph paper is not drawn.
        /// </summary>
        private double Ymin;
        private double Ymax;
        private double Xmin;
        private double Xmax;
        /// <summary>
        /// Cached spans Ymax - Ymin and Xmax - Xmin. OnChartStylePropChanged recomputes the scale
        /// constants only when one of these spans changes.
        /// </summary>
        private double YMaxYminDiff;
        private double XmaxXminDiff;
        private ChartStyleInfo _style;
        /// <summary>
        /// Always this control itself (set in Init). Axis labels are added here beside
        /// _chartCanvas, so they can sit outside the plotted area.
        /// </summary>
        private Canvas _textCanvas;
        private DoubleEpsilonService _epsilonSvc;
        /// <summary>
        /// Keyed by ChartStyleInfo.Name. DrawGraphPaper looks up the style's name with the indexer,
        /// so a name other than "eq" or "xover" throws KeyNotFoundException there.
        /// </summary>
        private readonly Dictionary<string, IShowMinorAxesPolicy> _showMinorAxesPolicies;
        /// <summary>
        /// Turns a point in _chartCanvas pixels into (frequency in Hz, gain) with both values
        /// clamped. Until RegisterCurveShapes replaces it, it is the stub from Init that returns
        /// (0,0).
        /// </summary>
        private Func<Point, Point> _pointToWorldSpaceConverter;
        /// <summary>
        /// Horizontal insets of _chartCanvas inside this control. The left one leaves room for half
        /// of the first frequency label; the right one leaves room for the magnitude labels.
        /// </summary>
        private double _leftOffset;
        private double _rightOffset;
        /// <summary>
        /// Pointer position inside the grabbed handle, recorded at mouse-down and cleared at
        /// mouse-up. The move handler does nothing while it is null, and the restraints subtract it
        /// so the grab point stays under the pointer.
        /// </summary>
        private Point? _dragStart;
        /// <summary>
        /// Chosen per drag by the handle's mouse-down action. It positions the handle element
        /// itself; DisabledRestraint leaves the handle where it is.
        /// </summary>
        private RestraintDelegate _movementRestraint;
        /// <summary>
        /// Pixel bounds of _chartCanvas, rebuilt only when its width or height changes. Redraw
        /// passes it to the params position policy.
        /// </summary>
        private Rect _chartRectangle;
        /// <summary>
        /// Places a handle's parameter display relative to the chart region. It is called after
        /// each handle is shown and after each curve change.
        /// </summary>
        private IParamsQuandrantSelector _paramsPositionPolicy;
        /// <summary>
        /// Right inset minus left inset. FreeRestraint uses it to limit how far left a freely
        /// dragged handle may go.
        /// </summary>
        private double _dragLeftOffset;
        private double _bottomOffset;
        private bool _isInitialised;
        private const string GraphPaperElement = "GPE";
        private const string GraphPaperElementKeyFormat = "GPE_{0}";
        /// <summary>
        /// Space of 40 px kept above and below the plotted area so handles at the axis limits stay
        /// fully visible. The double value is the total taken off the height for both edges.
        /// </summary>
        private const double MarginForBellCurveHandle = 40.0;
        private const double DoubleMarginForBellCurveHandle = 80;
        /// <summary>
        /// Shared by all instances and only ever incremented, so each chart gets a distinct debug
        /// name for the life of the process.
        /// </summary>
        private static int _instanceCounter;
        private readonly string _name;
        private BellCurveDragHandle _bellCurveHandle;
        private BellCurveAllPassFilterDragHandle _bellAfpCurveHandle;
        private LowShelfCurveDragHandle _lowShelfCurveHandle;
        private HighShelfCurveDragHandle _highShelfCurveHandle;
        private InputHighPassDragHandle _inputHighPassCurveHandle;
        private InputFirHighShelfDragHandle _inputFirHighShelfCurveHandle;
        private XoverHighPassDragHandle _xOverHighPassCurveHandle;
        private XoverLowPassDragHandle _xOverLowPassCurveHandle;
        /// <summary>
        /// Maps each handle to its mouse-down action. The shared mouse-down handler looks the
        /// sender up here, so every handle in _allDragHandles must also be a key.
        /// </summary>
        private Dictionary<UIElement, Action<UIElement, MouseButtonEventArgs>> _mouseDownActions;
        private List<UserControl> _allDragHandles;
        /// <summary>
        /// Added to the pointer position on every move so the value sent to the curve is the
        /// handle's centre rather than the exact spot the user grabbed.
        /// </summary>
        private Point _cursorPosOffsetInDragHandleCircle;
        /// <summary>
        /// Half of the shown handle's size. It is set by ShowDragHandle and used to centre the
        /// handle and to bound FreeRestraint.
        /// </summary>
        private HalfDimension _handleHalfDim;
        /// <summary>
        /// Last control size seen by AssociatedObject_SizeChanged. A size event that leaves both
        /// values unchanged does not redraw.
        /// </summary>
        private double _pW;
        private double _pH;

        /// <summary>
        /// Scale constants. C1 is log10 units per pixel, C2 is pixels per log10 unit, and C3 is
        /// pixels per gain unit. For example, Xmin = 1.301 and Xmax = 4.301 on a 600 px wide canvas
        /// give C2 = 200 and C1 = 0.005, and 30 dB of range over 300 px gives C3 = 10.
        /// </summary>
        private double C1;
        private double C2;
        private double C3;
        /// <summary>
        /// Z-indexes counted down from near int.MaxValue. The order runs border, curves, sum curve,
        /// idle handles and labels, then the handle being shown, so everything in the chart draws
        /// above grid lines placed at Int32.MinValue. The zero-dB label index works out to the same
        /// number as _draggablesStartZOrder.
        /// </summary>
        private readonly int _borderRectangleZOrder;
        private readonly int _curvesDefaultZOrder;
        private readonly int _sumCurveZOrder;
        private readonly int _draggablesStartZOrder;
        private readonly int _currentDraggableZOrder;
        private readonly int _zeroXAxisZorder;
        /// <summary>
        /// Start at double.MinValue, so the first ActionIfChanged in DrawGraphPaper always sees a
        /// change and computes the size and the scale constants.
        /// </summary>
        private double _absChartCanvasWidth;
        private double _absChartCanvasHeight;

        // Fallback brushes guarantee charts remain readable when themed resources are unavailable.
        private SolidColorBrush _majorGridLinesBrush;
        private SolidColorBrush _minorGridLinesBrush;
        /// <summary>
        /// Line widths in device-independent pixels. The major value is used for the 0 dB line and
        /// for frequency lines; the delta value is used for the other magnitude lines.
        /// </summary>
        private readonly double _majorGridLineStrokeThickness;
        private readonly double _majorGridLineStrokeThicknessDelta;
        private readonly double _minorGridLineStrokeThickness;
        private Brush _chartBorderBrush;
        private Brush _chartTextBrush;

        /// <summary>
        /// Gain under the pointer, clamped by the converter to the range -15 to 15.
        /// </summary>
        public double Gain
        {
            get => (double)GetValue(GainProperty);
            private set => SetValue(GainPropertyKey, value);
        }

        /// <summary>
        /// Frequency under the pointer in Hz, clamped by the converter to the first and last
        /// response frequencies.
        /// </summary>
        public double Frequency
        {
            get => (double)GetValue(FrequencyProperty);
            private set => SetValue(FrequencyPropertyKey, value);
        }

        /// <summary>
        /// Sets up fixed state only; curves, handles and scale constants come later through the
        /// Curves and ChartStyle properties and the Loaded event.
        /// </summary>
        public EqGraphChart()
        {
            // The offset of 100 below int.MaxValue leaves room for the following indexes, each one
            // higher than the last, without overflowing.
            _borderRectangleZOrder = int.MaxValue - 100;
            _curvesDefaultZOrder = _borderRectangleZOrder + 1;
            _sumCurveZOrder = _curvesDefaultZOrder + 1;
            _draggablesStartZOrder = _sumCurveZOrder + 1;
            _currentDraggableZOrder = _draggablesStartZOrder + 1;
            _zeroXAxisZorder = _sumCurveZOrder + 1;
            _absChartCanvasWidth = double.MinValue;
            _absChartCanvasHeight = double.MinValue;
            _majorGridLineStrokeThickness = 0.3;
            _majorGridLineStrokeThicknessDelta = 0.2;
            _minorGridLineStrokeThickness = 0.1;
            // Brushes must exist before anything draws, because DrawGraphPaper clones the grid
            // brushes for every line.
            ResolveThemeBrushes();
            MinWidth = 450;
            MinWidth = 250;
            Background = Brushes.Transparent;
            VerticalAlignment = VerticalAlignment.Stretch;
            // One policy per style name; the chosen policy draws the minor frequency gridlines
            // that suit that chart type.
            _showMinorAxesPolicies = new Dictionary<string, IShowMinorAxesPolicy>
            {
                {"eq", new EqShowMinorAxesPolicy()},
                {"xover", new XoverShowMinorAxesPolicy()}
            };

            // Pre-increment, so the first chart is EqChart1.
            _name = $"EqChart{++_instanceCounter}";
            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {
                ToolTip = _name;
            }

            // Init is idempotent, so a later call from OnCurvesChanged does nothing while this
            // instance is still initialised.
            Init(this);

            _paramsPositionPolicy = new Policy1QuandrantSelector();

            // Handler for Loaded. The theme subscription added here is removed in Unloaded, so the
            // chart responds to theme changes only while it is loaded.
            Loaded += (s, e) =>
            {
                DaltetiaThemeManager.ThemeChanged += OnThemeChanged;
                // Handles exist only after Curves has been set, so a chart loaded without curves
                // skips the redraw.
                if (_allDragHandles == null)
                {
                    return;
                }

                _allDragHandles.ForEach(i =>
                {
                    i.Visibility = Visibility.Hidden;
                    SetZIndex(i, _draggablesStartZOrder);
                });
                // Width and height are final by the time Loaded runs, so the scale constants are
                // refreshed from them before redrawing.
                CalcC1();
                CalcC2();
                CalcC3();
                CalcC3();

                Redraw();
            };
            // Handler for Unloaded. It hides the handles and empties the inner canvas; a later
            // Loaded event redraws everything.
            Unloaded += (s, e) =>
            {
                DaltetiaThemeManager.ThemeChanged -= OnThemeChanged;
                if (_allDragHandles == null)
                {
                    return;
                }

                _allDragHandles.ForEach(i => i.Visibility = Visibility.Hidden);
                // Children are cleared under the collection's SyncRoot, the same lock
                // DrawGraphPaper and Redraw take while adding elements.
                lock (_chartCanvas.Children.SyncRoot)
                {
                    _chartCanvas.Children.Clear();
                }
            };
        }
        /// <summary>
        /// Backs the DebuggerDisplay attribute and treats a null Curves as zero curves.
        /// </summary>
        private string DebugName
        {
            get
            {
                var count = Curves == null ? 0 : Curves.Count;
                return $"{_name} {count} curve(s)";
            }
        }

        /// <summary>
        /// Runs each time a new Curves collection is assigned and replaces every handle with a
        /// fresh instance. Old handles are not detached here; Redraw moves the new ones into
        /// _chartCanvas.
        /// </summary>
        private void InitializeDragHandles()
        {
            _bellCurveHandle = new BellCurveDragHandle();
            _bellAfpCurveHandle = new BellCurveAllPassFilterDragHandle();
            _inputHighPassCurveHandle = new InputHighPassDragHandle();
            _lowShelfCurveHandle = new LowShelfCurveDragHandle();
            _highShelfCurveHandle = new HighShelfCurveDragHandle();
            _inputFirHighShelfCurveHandle = new InputFirHighShelfDragHandle();
            _xOverHighPassCurveHandle = new XoverHighPassDragHandle();
            _xOverLowPassCurveHandle = new XoverLowPassDragHandle();



            // Every handle gets an entry, because the shared mouse-down handler indexes this
            // dictionary with the sender and a missing key would throw.
            _mouseDownActions = new Dictionary<UIElement, Action<UIElement, MouseButtonEventArgs>>
            {
                {_bellCurveHandle, BellCurveMouseDownAction},
                {_inputHighPassCurveHandle, InputHighPassMouseDownAction},
                {_lowShelfCurveHandle, LowShelfMouseDownAction},
                {_highShelfCurveHandle, HighShelfMouseDownAction},
                {_inputFirHighShelfCurveHandle, InputFirHighShelfCurveMouseDownAction},
                {_xOverHighPassCurveHandle, XOverHighPassCurveMouseDownAction},
                {_xOverLowPassCurveHandle, XOverLowPassCurveMouseDownAction},
                {_bellAfpCurveHandle, BellAfpCurveCurveMouseDownAction}
            };
            // This list is what Redraw, the show and hide methods, and PrepareCurveRestraints walk
            // over. A handle left out of it would never be placed or wired for dragging.
            _allDragHandles = new List<UserControl>(new UserControl[]
                {
                    _bellCurveHandle, _inputHighPassCurveHandle, _lowShelfCurveHandle, _highShelfCurveHandle,
                    _inputFirHighShelfCurveHandle, _xOverHighPassCurveHandle, _xOverLowPassCurveHandle,
                    _bellAfpCurveHandle
                }
            );
            // Must run after the list above exists, because it attaches the mouse handlers to each
            // handle in it.
            PrepareCurveRestraints();
            _allDragHandles.ForEach(i => i.IsVisibleChanged += DragHandleVisibleChanged);
        }
        /// <summary>
        /// Keeps the curve's highlight in step with its handle: showing the handle highlights the
        /// associated curve and hiding it removes the highlight. The sender must be an
        /// IDragHandleControl whose curve implements ICurveVisualState, or the casts throw.
        /// </summary>
        private void DragHandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((ICurveVisualState)((IDragHandleControl)sender).AssociatedCurve).ShowHightlight();
            }
            else
            {
                ((ICurveVisualState)((IDragHandleControl)sender).AssociatedCurve).RemoveHightlight();
            }
        }

        /// <summary>
        /// Prepares a drag of the low-shelf handle. It hides the curve labels, confines the cursor
        /// to the chart on screen, chooses the restraint for the handle's movement mode, then
        /// captures the mouse and hides the pointer.
        /// </summary>
        private void LowShelfMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_lowShelfCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Free:
                    // Free mode computes the offset from the pointer to the handle's centre in
                    // chart pixels. For example, a centre at (340,90) grabbed at (345,95) gives an
                    // offset of (-5,-5), so a later pointer at (400,95) is treated as (395,90).
                    var pointAtvisual = args.GetPosition(_chartCanvas);
                    var pointInSim = NormalizePoint(new Point(Math.Log10(_lowShelfCurveHandle.Frequency), _lowShelfCurveHandle.Gain));
                    var point1 = pointInSim.X - pointAtvisual.X;
                    var point2 = pointInSim.Y - pointAtvisual.Y;
                    _cursorPosOffsetInDragHandleCircle = new Point(point1, point2);
                    _movementRestraint = FreeRestraint;
                    break;
                case Movement.Horizontal:
                    // Horizontal mode measures the pointer against the horizontal grip's midpoint,
                    // so only X is corrected; grabbing 3 px right of the midpoint gives an offset
                    // of (-3,0).
                    var pos = args.GetPosition(_lowShelfCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_lowShelfCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Vertical:
                    var pos2 = args.GetPosition(_lowShelfCurveHandle.VerticalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, _lowShelfCurveHandle.VerticalMovementDragPoint.Height / 2 - pos2.Y);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, 0);
                    _movementRestraint = VerticalRestraint;
                    break;
            }

            // Capturing the mouse keeps move and up events flowing to the handle even when the
            // pointer leaves it; the mouse-up handler releases the capture.
            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Prepares a drag of the crossover low-pass handle. Only Fixed and Horizontal choose a
        /// restraint; Free and Vertical keep the current one, which is DisabledRestraint after
        /// setup and after every mouse-up.
        /// </summary>
        private void XOverLowPassCurveMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_xOverLowPassCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_xOverLowPassCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_xOverLowPassCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Free:
                    break;
                case Movement.Vertical:
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Same flow as the low-pass action, applied to the crossover high-pass handle. Only Fixed
        /// and Horizontal set a restraint.
        /// </summary>
        private void XOverHighPassCurveMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_xOverHighPassCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_xOverHighPassCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_xOverHighPassCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Free:
                    break;
                case Movement.Vertical:
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Same four-mode flow as the low-shelf action, applied to the input FIR high-shelf handle
        /// and its grips.
        /// </summary>
        private void InputFirHighShelfCurveMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_inputFirHighShelfCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Free:
                    var pointAtvisual = args.GetPosition(_chartCanvas);
                    var pointInSim = NormalizePoint(new Point(Math.Log10(_inputFirHighShelfCurveHandle.Frequency), _inputFirHighShelfCurveHandle.Gain));
                    var point1 = pointInSim.X - pointAtvisual.X;
                    var point2 = pointInSim.Y - pointAtvisual.Y;
                    _cursorPosOffsetInDragHandleCircle = new Point(point1, point2);
                    _movementRestraint = FreeRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_inputFirHighShelfCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_inputFirHighShelfCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Vertical:
                    var pos2 = args.GetPosition(_inputFirHighShelfCurveHandle.VerticalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, _inputFirHighShelfCurveHandle.VerticalMovementDragPoint.Height / 2 - pos2.Y);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, 0);
                    _movementRestraint = VerticalRestraint;
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Same four-mode flow as the low-shelf action, applied to the high-shelf handle and its
        /// grips.
        /// </summary>
        private void HighShelfMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_highShelfCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Free:
                    var pointAtvisual = args.GetPosition(_chartCanvas);
                    var pointInSim = NormalizePoint(new Point(Math.Log10(_highShelfCurveHandle.Frequency), _highShelfCurveHandle.Gain));
                    var point1 = pointInSim.X - pointAtvisual.X;
                    var point2 = pointInSim.Y - pointAtvisual.Y;
                    _cursorPosOffsetInDragHandleCircle = new Point(point1, point2);
                    _movementRestraint = FreeRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_highShelfCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_highShelfCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Vertical:
                    var pos2 = args.GetPosition(_highShelfCurveHandle.VerticalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, _highShelfCurveHandle.VerticalMovementDragPoint.Height / 2 - pos2.Y);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, 0);
                    _movementRestraint = VerticalRestraint;
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Prepares a drag of the input high-pass handle, which supports only Fixed and Horizontal;
        /// any other mode keeps the restraint already set.
        /// </summary>
        private void InputHighPassMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_inputHighPassCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_inputHighPassCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_inputHighPassCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Prepares a drag of the bell handle. Unlike the shelves, Free mode measures the pointer
        /// against the centre of the dedicated free grip.
        /// </summary>
        private void BellCurveMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_bellCurveHandle.Movement)
            {
                case Movement.Fixed:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Free:
                    // Worked case: a 20×20 free grip grabbed at (6,14) gives an offset of (4,-4),
                    // which moves the reported point back to the grip's centre.
                    var pos = args.GetPosition(_bellCurveHandle.FreeMovementDragPoint);
                    var point1 = _bellCurveHandle.FreeMovementDragPoint.Width / 2 - pos.X;
                    var point2 = _bellCurveHandle.FreeMovementDragPoint.Height / 2 - pos.Y;
                    _cursorPosOffsetInDragHandleCircle = new Point(point1, point2);
                    _movementRestraint = FreeRestraint;
                    break;
                case Movement.Horizontal:
                    var pos2 = args.GetPosition(_bellCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_bellCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos2.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Vertical:
                    var pos3 = args.GetPosition(_bellCurveHandle.VerticalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, _bellCurveHandle.VerticalMovementDragPoint.Height / 2 - pos3.Y);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(0, 0);
                    _movementRestraint = VerticalRestraint;
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Prepares a drag of the all-pass bell handle. Its Vertical mode is treated like Fixed, so
        /// only a horizontal drag can change it.
        /// </summary>
        private void BellAfpCurveCurveMouseDownAction(UIElement element, MouseButtonEventArgs args)
        {
            HideMovableCurveLabels();
            SetClipTegion();
            switch (_bellAfpCurveHandle.Movement)
            {
                case Movement.Fixed:
                case Movement.Vertical:
                    _movementRestraint = DisabledRestraint;
                    break;
                case Movement.Horizontal:
                    var pos = args.GetPosition(_bellAfpCurveHandle.HorizontalMovementDragPoint);
                    _cursorPosOffsetInDragHandleCircle =
                        new Point(_bellAfpCurveHandle.HorizontalMovementDragPoint.Width / 2 - pos.X, 0);
                    _movementRestraint = HorizontalRestraint;
                    break;
                case Movement.Free:
                    break;
            }

            element.CaptureMouse();
            Cursor = Cursors.None;
        }

        /// <summary>
        /// Runs when Curves is assigned. Init first ensures the inner canvas exists, then the
        /// handlers on the old collection are removed, and the new collection gets fresh handles,
        /// hooked curves, the current style and a full redraw.
        /// </summary>
        private static void OnCurvesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var eqGraphChart = (EqGraphChart) d;

            eqGraphChart.Init(eqGraphChart);

            if (e.OldValue != null)
            {
                var oldCollection = (ObservableCollection<ResponseCurveBase>)e.OldValue;
                // unregister
                oldCollection.CollectionChanged -= eqGraphChart.Graphs_CollectionChanged;
                // Curves already returns the new collection at this point, so this call walks the
                // new items, not the ones in OldValue.
                eqGraphChart.UnregisterCurveShapes();
            }

            if (e.NewValue != null)
            {
                //unregister
                eqGraphChart.SizeChanged -= eqGraphChart.AssociatedObject_SizeChanged;
                eqGraphChart.MouseMove -= eqGraphChart.AssociatedObject_MouseMove;
                //unregister and init
                if (eqGraphChart.Curves != null)
                {
                    lock (eqGraphChart._chartCanvas.Children.SyncRoot)
                    {
                        eqGraphChart._chartCanvas.Children.Clear();
                    }
                }
                eqGraphChart.InitializeDragHandles();
                // Assigning the value the property already holds does not raise another change, so
                // this does not re-enter the callback.
                eqGraphChart.Curves = (ObservableCollection<ResponseCurveBase>)e.NewValue;
                // Hooking the curves builds the world-space converter and gives each curve its
                // normalize functions, which Redraw's Normalize calls need.
                eqGraphChart.RegisterCurveShapes();
                eqGraphChart.SetStyle(eqGraphChart.ChartStyle);
                eqGraphChart.Redraw();
                eqGraphChart.Curves.CollectionChanged += eqGraphChart.Graphs_CollectionChanged;
                eqGraphChart.SizeChanged += eqGraphChart.AssociatedObject_SizeChanged;
                eqGraphChart.MouseMove += eqGraphChart.AssociatedObject_MouseMove;
            }

            if (e.NewValue == null && e.OldValue != null)
            {
                // unregister
                ((ObservableCollection<ResponseCurveBase>)e.OldValue).CollectionChanged -= eqGraphChart.Graphs_CollectionChanged;
                eqGraphChart.SizeChanged -= eqGraphChart.AssociatedObject_SizeChanged;
                eqGraphChart.MouseMove -= eqGraphChart.AssociatedObject_MouseMove;
                lock (eqGraphChart._chartCanvas.Children.SyncRoot)
                {
                    eqGraphChart._chartCanvas.Children.Clear();
                }
                eqGraphChart.UnregisterCurveShapes();
                eqGraphChart.Curves = null;
            }
        }

        /// <summary>
        /// Publishes the pointer's world position through the read-only Frequency and Gain
        /// properties. The conversion uses the clamping converter, so positions outside the plot
        /// report the nearest limit.
        /// </summary>
        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            Point mouseLocationAtEq = e.GetPosition(_chartCanvas);
            var mouseLoc = _pointToWorldSpaceConverter.Invoke(mouseLocationAtEq);
            Frequency = mouseLoc.X;
            Gain = mouseLoc.Y;
        }

        /// <summary>
        /// Hides every other handle, centres this one on the curve's point in chart pixels, and
        /// raises it above the idle handles. For example, a point at (340,90) with a 24×24 handle
        /// sets Left to 328 and Top to 78.
        /// </summary>
        private void ShowDragHandle(UserControl handleElement, double frequency, double gain)
        {
            var zIndex = _draggablesStartZOrder;
            _allDragHandles.Except(new[] { handleElement }).ToList().ForEach(i => i.Visibility = Visibility.Hidden);
            var point = NormalizePoint(new Point(Math.Log10(frequency), gain));
            _handleHalfDim = new HalfDimension(handleElement);
            Canvas.SetLeft(handleElement, point.X - _handleHalfDim.HalfWidth);
            Canvas.SetTop(handleElement, point.Y - _handleHalfDim.HalfHeight);
            handleElement.Visibility = Visibility.Visible;
            SetZIndex(handleElement, _currentDraggableZOrder);
        }

        /// <summary>
        /// Raised by a bell curve that wants its grab handle. It first clears the highlight on
        /// every other curve, so only one curve is highlighted at a time.
        /// </summary>
        private void ShowBellHandle(object sender, MouseEventArgs e)
        {
            var bell = (BellCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    bell
                }).ToList().ForEach(i => i.RemoveHightlight());

            // Hidden, non-draggable or read-only curves get no handle. The other curves have
            // already lost their highlight at this point.
            if (!bell.IsVisible || !bell.CurveLabel.IsDragable || bell.IsReadOnly)
            {
                return;
            }

            ((ICurveVisualState)bell).ShowHightlight();
            // In all-pass mode the handle sits on the 0 dB line, because the handle only moves
            // along frequency in that mode.
            if (bell.IsAllPassFilterMode)
            {
                _bellAfpCurveHandle.AssociatedCurve = bell;
                ShowDragHandle(_bellAfpCurveHandle, bell.Frequency, 0);
                _paramsPositionPolicy.Resolve(_bellAfpCurveHandle, _dragStart);
            }
            else
            {
                _bellCurveHandle.AssociatedCurve = bell;
                ShowDragHandle(_bellCurveHandle, bell.Frequency, bell.Gain);
                _paramsPositionPolicy.Resolve(_bellCurveHandle, _dragStart);
            }
        }

        /// <summary>
        /// Same flow as ShowBellHandle for a low-shelf curve, placing the handle at the curve's
        /// frequency and gain.
        /// </summary>
        private void ShowLowShelfHandle(object sender, MouseEventArgs e)
        {
            var lowShelf = (LowShelfEqCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    lowShelf
                }).ToList().ForEach(i => i.RemoveHightlight());

            if (!lowShelf.IsVisible || !lowShelf.CurveLabel.IsDragable || lowShelf.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)lowShelf).ShowHightlight();
            _lowShelfCurveHandle.AssociatedCurve = lowShelf;
            ShowDragHandle(_lowShelfCurveHandle, lowShelf.Frequency, lowShelf.Gain);
            _paramsPositionPolicy.Resolve(_lowShelfCurveHandle, _dragStart);
        }
        /// <summary>
        /// Same flow as ShowBellHandle for a high-shelf curve, placing the handle at the curve's
        /// frequency and gain.
        /// </summary>
        private void ShowHighShelfHandle(object sender, MouseEventArgs e)
        {
            var highShelf = (HighShelfEqCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    highShelf
                }).ToList().ForEach(i => i.RemoveHightlight());

            if (!highShelf.IsVisible || !highShelf.CurveLabel.IsDragable || highShelf.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)highShelf).ShowHightlight();
            _highShelfCurveHandle.AssociatedCurve = highShelf;
            ShowDragHandle(_highShelfCurveHandle, highShelf.Frequency, highShelf.Gain);
            _paramsPositionPolicy.Resolve(_highShelfCurveHandle, _dragStart);
        }
        /// <summary>
        /// Same flow as ShowBellHandle for the input high-pass curve. The handle is pinned to 0 dB,
        /// since only frequency can be dragged.
        /// </summary>
        private void ShowInputHighPassHandle(object sender, MouseEventArgs e)
        {
            var highPass = (InputHighPassCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    highPass
                }).ToList().ForEach(i => i.RemoveHightlight());

            if (!highPass.IsVisible || !highPass.CurveLabel.IsDragable || highPass.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)highPass).ShowHightlight();
            _inputHighPassCurveHandle.AssociatedCurve = highPass;
            ShowDragHandle(_inputHighPassCurveHandle, highPass.Frequency, 0);
            _paramsPositionPolicy.Resolve(_inputHighPassCurveHandle, _dragStart);
        }
        /// <summary>
        /// Same flow as ShowBellHandle for the crossover low-pass curve. The handle is pinned to 0
        /// dB.
        /// </summary>
        private void ShowXOverLowPassHandle(object sender, MouseEventArgs e)
        {
            var lowPass = (XOverLowPassFilterCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    lowPass
                }).ToList().ForEach(i => i.RemoveHightlight());

            if (!lowPass.IsVisible || !lowPass.CurveLabel.IsDragable || lowPass.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)lowPass).ShowHightlight();
            _xOverLowPassCurveHandle.AssociatedCurve = lowPass;
            ShowDragHandle(_xOverLowPassCurveHandle, lowPass.Frequency, 0);
            _paramsPositionPolicy.Resolve(_xOverLowPassCurveHandle, _dragStart);
        }

        /// <summary>
        /// Unlike the other show methods, this one first clears the highlight of every curve,
        /// including this one, and then highlights it again only if the checks pass.
        /// </summary>
        private void ShowXOverHighPassHandle(object sender, MouseEventArgs e)
        {
            var highPass = (XOverHighPassFilterCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().ToList().ForEach(i => i.RemoveHightlight());

            if (!highPass.IsVisible || !highPass.CurveLabel.IsDragable || highPass.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)highPass).ShowHightlight();
            _xOverHighPassCurveHandle.AssociatedCurve = highPass;
            ShowDragHandle(_xOverHighPassCurveHandle, highPass.Frequency, 0);
            _paramsPositionPolicy.Resolve(_xOverHighPassCurveHandle, _dragStart);
        }

        /// <summary>
        /// Same flow as ShowBellHandle for the input FIR high-shelf curve, placing the handle at
        /// the curve's frequency and gain.
        /// </summary>
        private void ShowInputFirHighShelfHandle(object sender, MouseEventArgs e)
        {
            var highShelf = (InputFirHighShelfEqCurveViewModel)sender;
            Curves.OfType<ICurveVisualState>().Except(
                new[]
                {
                    highShelf
                }).ToList().ForEach(i => i.RemoveHightlight());

            if (!highShelf.IsVisible || !highShelf.CurveLabel.IsDragable || highShelf.IsReadOnly)
            {
                return;
            }
            ((ICurveVisualState)highShelf).ShowHightlight();
            _inputFirHighShelfCurveHandle.AssociatedCurve = highShelf;
            ShowDragHandle(_inputFirHighShelfCurveHandle, highShelf.Frequency, highShelf.Gain);
            _paramsPositionPolicy.Resolve(_inputFirHighShelfCurveHandle, _dragStart);
        }

        /// <summary>
        /// Clears every curve highlight, hides all handles and restores the arrow cursor.
        /// </summary>
        private void HideDragHandles(object sender, EventArgs e)
        {
            Curves.OfType<ICurveVisualState>().ToList().ForEach(i => i.RemoveHightlight());
            _allDragHandles.ForEach(i => i.Visibility = Visibility.Hidden);
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes the handlers that RegisterCurveShapes added, using the same type tests in the
        /// same order, so each removal targets the handler actually added. Crossover curves are
        /// unhooked through their low-pass and high-pass parts.
        /// </summary>
        internal void UnregisterCurveShapes()
        {
            if (Curves == null)
            {
                return;
            }

            foreach (var responseCurveBase in Curves)
            {
                if (responseCurveBase is BellCurveViewModel bell)
                {
                    bell.EqPointAltered -= Bell_EqPointAltered;
                    bell.ShowGrabHandle -= ShowBellHandle;
                }
                else if (responseCurveBase is InputHighPassCurveViewModel highPass)
                {
                    highPass.PropertyChanged -= HighpassFilter_PropertyChanged;
                    highPass.ShowGrabHandle -= ShowInputHighPassHandle;
                }
                else if (responseCurveBase is LowShelfEqCurveViewModel lowShelf)
                {
                    lowShelf.EqPointAltered -= LowShelf_EqPointAltered;
                    lowShelf.ShowGrabHandle -= ShowLowShelfHandle;
                }
                else if (responseCurveBase is HighShelfEqCurveViewModel highShelf)
                {
                    highShelf.EqPointAltered -= HighShelf_EqPointAltered;
                    highShelf.ShowGrabHandle -= ShowHighShelfHandle;
                }
                else if (responseCurveBase is InputFirHighShelfEqCurveViewModel next)
                {
                    next.EqPointAltered -= InputFirHighShelf_EqPointAltered;
                    next.ShowGrabHandle -= ShowInputFirHighShelfHandle;
                }
                else if (responseCurveBase is XOverCurveViewModel xover)
                {
                    xover.LowPass.PropertyChanged -= XOverLowPassFilter_PropertyChanged;
                    xover.LowPass.ShowGrabHandle -= ShowXOverLowPassHandle;
                    xover.HighPass.PropertyChanged -= XOverHighPassFilter_PropertyChanged;
                    xover.HighPass.ShowGrabHandle -= ShowXOverHighPassHandle;
                }
            }
        }

        /// <summary>
        /// Shows the labels of visible, draggable curves at the idle-handle z-index. Crossover
        /// parts are handled apart from the other curves, and each part's label follows its own
        /// IsDragable flag.
        /// </summary>
        internal void ShowMoveableCurveLabels()
        {
            if (Curves == null)
            {
                return;
            }

            Curves.OfType<IDragableCurveHandle>()
                .Where(i => i.CurveLabel != null && ((ResponseCurveBase)i).IsVisible && i.CurveLabel.IsDragable).ToList()
                .ForEach(i =>
                {
                    i.CurveLabel.Visibility = Visibility.Visible;
                    SetZIndex(i.CurveLabel, _draggablesStartZOrder);
                });
            Curves.OfType<XOverCurveViewModel>().Where(i => i.IsVisible && i.IsDraggable).ToList()
                .ForEach(delegate (XOverCurveViewModel i)
                {
                    i.LowPass.CurveLabel.Visibility =
                        i.LowPass.CurveLabel.IsDragable ? Visibility.Visible : Visibility.Hidden;
                    i.HighPass.CurveLabel.Visibility =
                        i.HighPass.CurveLabel.IsDragable ? Visibility.Visible : Visibility.Hidden;
                    SetZIndex(i.LowPass.CurveLabel, _draggablesStartZOrder);
                    SetZIndex(i.HighPass.CurveLabel, _draggablesStartZOrder);
                });
        }

        /// <summary>
        /// Hides every curve label, including those of both crossover parts, so no label lies under
        /// the pointer during a drag. Crossover labels are hidden only when the crossover is
        /// visible.
        /// </summary>
        internal void HideMovableCurveLabels()
        {
            if (Curves == null)
            {
                return;
            }

            Curves.OfType<IDragableCurveHandle>().Where(i => i.CurveLabel != null).ToList()
                .ForEach(i => i.CurveLabel.Visibility = Visibility.Hidden);
            Curves.OfType<XOverCurveViewModel>().Where(i => i.IsVisible).ToList().ForEach(delegate (XOverCurveViewModel i)
            {
                i.LowPass.CurveLabel.Visibility = Visibility.Hidden;
                i.HighPass.CurveLabel.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Centres an element on a (frequency in Hz, gain) point. It uses Width and Height rather
        /// than ActualWidth and ActualHeight, so the element needs explicit sizes; an auto-sized
        /// element gives NaN offsets.
        /// </summary>
        private void Reposition(FrameworkElement element, double frequency, double gain)
        {
            // Frequency must be positive: Log10 of 0 is negative infinity and of a negative value
            // is NaN.
            var p = NormalizePoint(new Point(Math.Log10(frequency), gain));
            Canvas.SetLeft(element, p.X - (element.Width / 2));
            Canvas.SetTop(element, p.Y - (element.Height / 2));
        }

        /// <summary>
        /// Keeps the bell curve's label and the parameter display in step with the curve.
        /// Dispatcher.Invoke runs the work on the application's UI thread, where canvas positions
        /// may be changed, and blocks the raising thread until it finishes.
        /// </summary>
        private void Bell_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // An event that changes neither frequency nor gain moves nothing.
                if (!e.IsFrequencyAltered && !e.IsGainAltered)
                {
                    return;
                }

                var self = (BellCurveViewModel)sender;
                // In all-pass mode the label stays on the 0 dB line, matching where ShowBellHandle
                // puts the handle.
                Reposition(self.CurveLabel, e.Frequency, e.IsAllPassFilterMode ? 0 : e.Gain);
                _paramsPositionPolicy.Resolve(_bellCurveHandle, _dragStart);
                // Both bell handles are refreshed, because either one may be showing for this
                // curve.
                _paramsPositionPolicy.Resolve(_bellAfpCurveHandle, _dragStart);

            });
        }

        /// <summary>
        /// Reacts to any property change of the input high-pass curve, with no filter on the
        /// property name, and keeps the label at the curve's frequency on the 0 dB line.
        /// </summary>
        private void HighpassFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var self = (InputHighPassCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, 0);
                _paramsPositionPolicy.Resolve(_inputHighPassCurveHandle, _dragStart);
            });
        }

        /// <summary>
        /// Same as the input high-pass handler, for the crossover low-pass part.
        /// </summary>
        private void XOverLowPassFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var self = (XOverLowPassFilterCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, 0);
                _paramsPositionPolicy.Resolve(_xOverLowPassCurveHandle, _dragStart);
            });
        }

        /// <summary>
        /// Same as the input high-pass handler, for the crossover high-pass part.
        /// </summary>
        private void XOverHighPassFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var self = (XOverHighPassFilterCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, 0);
                _paramsPositionPolicy.Resolve(_xOverHighPassCurveHandle, _dragStart);
            });
        }

        /// <summary>
        /// Moves the low-shelf label to the curve's current frequency and gain, read from the curve
        /// rather than from the event arguments.
        /// </summary>
        private void LowShelf_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!e.IsFrequencyAltered && !e.IsGainAltered)
                {
                    return;
                }

                var self = (LowShelfEqCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, self.Gain);
                _paramsPositionPolicy.Resolve(_lowShelfCurveHandle, _dragStart);

            });
        }

        /// <summary>
        /// Moves the high-shelf label to the curve's current frequency and gain.
        /// </summary>
        private void HighShelf_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!e.IsFrequencyAltered && !e.IsGainAltered)
                {
                    return;
                }

                var self = (HighShelfEqCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, self.Gain);
                _paramsPositionPolicy.Resolve(_highShelfCurveHandle, _dragStart);

            });
        }

        /// <summary>
        /// Moves the input FIR high-shelf label to the curve's current frequency and gain.
        /// </summary>
        private void InputFirHighShelf_EqPointAltered(object sender, InputFirHighShelfCurveEqPointAlteredEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!e.IsFrequencyAltered && !e.IsGainAltered)
                {
                    return;
                }

                var self = (InputFirHighShelfEqCurveViewModel)sender;
                Reposition(self.CurveLabel, self.Frequency, self.Gain);
                _paramsPositionPolicy.Resolve(_inputFirHighShelfCurveHandle, _dragStart);

            });
        }
        /// <summary>
        /// Builds the world-space converter and hooks every curve's events, then gives each curve
        /// its normalize and denormalize functions. When there is no crossover, at least one bell
        /// curve is required, because First throws InvalidOperationException on an empty sequence.
        /// </summary>
        internal void RegisterCurveShapes()
        {
            double minFreq;
            double maxFreq;

            // The frequency clamp comes from the first and last points of the crossover's response
            // if there is one, otherwise from the first bell curve's response.
            var xover = Curves.OfType<XOverCurveViewModel>().FirstOrDefault();
            if (xover == null)
            {
                var limits = Curves.OfType<BellCurveViewModel>().First();
                maxFreq = limits.LastResponse.Frequency;
                minFreq = limits.FirstResponse.Frequency;
            }
            else
            {
                //possess chart image boundaries
                var freqResponses = xover.FrequencyResponse.GetList();
                maxFreq = freqResponses.Last().Frequency;
                minFreq = freqResponses.First().Frequency;
            }


            // The lambda reads Xmin, C1, the canvas height, YMaxYminDiff and Ymin when it runs,
            // not when it is built, so later style and size changes apply without rebuilding it.
            // Only the frequency limits are captured here.
            _pointToWorldSpaceConverter = p =>
            {
                //should convert screen space to world space
                var freq = Math.Pow(10, Xmin + (p.X * C1));
                if (freq <= minFreq)
                {
                    freq = minFreq;
                }

                if (freq >= maxFreq)
                {
                    freq = maxFreq;
                }

                // Pixel Y grows downward, so it is flipped against the canvas height. With H =
                // 300, a range of 30 dB and Ymin = -15, Y = 90 gives (210/300)·30 - 15 = 6 dB.
                var gain = ((_absChartCanvasHeight - p.Y) / _absChartCanvasHeight) * YMaxYminDiff + Ymin;
                // Gain is clamped to the range -15 to 15 regardless of the style's magnitude
                // bounds.
                if (gain <= (-15))
                {
                    gain = -15;
                }

                if (gain >= 15)
                {
                    gain = 15;
                }

                var translatedOut = new Point { X = freq, Y = gain };
                return translatedOut;
            };

            foreach (var responseCurveBase in Curves)
            {
                if (responseCurveBase is BellCurveViewModel bell)
                {
                    bell.EqPointAltered += Bell_EqPointAltered;
                    bell.ShowGrabHandle += ShowBellHandle;
                }
                else if (responseCurveBase is InputHighPassCurveViewModel highPass)
                {
                    highPass.PropertyChanged += HighpassFilter_PropertyChanged;
                    highPass.ShowGrabHandle += ShowInputHighPassHandle;

                }
                else if (responseCurveBase is LowShelfEqCurveViewModel lowShelf)
                {
                    lowShelf.EqPointAltered += LowShelf_EqPointAltered;
                    lowShelf.ShowGrabHandle += ShowLowShelfHandle;
                }
                else if (responseCurveBase is HighShelfEqCurveViewModel highShelf)
                {
                    highShelf.EqPointAltered += HighShelf_EqPointAltered;
                    highShelf.ShowGrabHandle += ShowHighShelfHandle;
                }
                else if (responseCurveBase is InputFirHighShelfEqCurveViewModel nextLowShelf)
                {
                    nextLowShelf.EqPointAltered += InputFirHighShelf_EqPointAltered;
                    nextLowShelf.ShowGrabHandle += ShowInputFirHighShelfHandle;
                }
                else if (responseCurveBase is XOverCurveViewModel crossOver)
                {
                    crossOver.LowPass.PropertyChanged += XOverLowPassFilter_PropertyChanged;
                    crossOver.LowPass.ShowGrabHandle += ShowXOverLowPassHandle;
                    crossOver.HighPass.PropertyChanged += XOverHighPassFilter_PropertyChanged;
                    crossOver.HighPass.ShowGrabHandle += ShowXOverHighPassHandle;
                }

                // Same mapping as NormalizePoint. It reads the fields on every call, so later
                // style and size changes reach the curves too.
                Func<double, double, Point> normalize = (x, y) =>
                {
                    var translatedOut = new Point { X = (x - Xmin) * C2, Y = _absChartCanvasHeight - ((y - Ymin) * C3) };
                    return translatedOut;
                };
                // Same as the converter above but without clamping, so curves can map points that
                // lie outside the limits.
                Func<Point, Point> deNormalize = p =>
                {
                    var translatedOut = new Point
                    {
                        X = Math.Pow(10, Xmin + (p.X * C1)),
                        Y = ((_absChartCanvasHeight - p.Y) / _absChartCanvasHeight) * YMaxYminDiff + Ymin
                    };
                    return translatedOut;
                };

                responseCurveBase.Register(normalize, deNormalize);
            }

            // Labels start hidden; MouseEnter shows them once the pointer enters the chart.
            HideMovableCurveLabels();
        }

        /// <summary>
        /// The collection of response curves this chart draws and lets the user edit.
        /// </summary>
        public ObservableCollection<ResponseCurveBase> Curves
        {
            get => (ObservableCollection<ResponseCurveBase>)GetValue(CurvesProperty);
            set => SetValue(CurvesProperty, value);
        }

        /// <summary>
        /// Runs the change callback only when the new value differs by exact equality. NaN never
        /// equals itself, so a NaN value runs the callback on every call.
        /// </summary>
        private static void ActionIfChanged(double original, double value, Action<double> change)
        {
            if (original == value)
            {
                return;
            }

            change.Invoke(value);
        }

        /// <summary>
        /// Updates the axis bounds and scale constants from the new style and redraws when any of
        /// them changed. Size and mouse handlers are detached during the update, so a layout pass
        /// started by it cannot redraw with half-updated bounds.
        /// </summary>
        private static void OnChartStylePropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (EqGraphChart)d;
            var value = (ChartStyleInfo)e.NewValue;

            // A null style clears the drawing but keeps the text canvas's first child, the inner
            // canvas, and reattaches the handlers so the chart reacts again when a style arrives.
            if (value == null)
            {
                self.SizeChanged -= self.AssociatedObject_SizeChanged;
                self.MouseMove -= self.AssociatedObject_MouseMove;
                self.UnregisterCurveShapes();
                lock (self._chartCanvas.Children.SyncRoot)
                {
                    self._chartCanvas.Children.Clear();
                }

                self._textCanvas.Children.RemoveRange(1, self._textCanvas.Children.Count - 1);
                self.SizeChanged += self.AssociatedObject_SizeChanged;
                self.MouseMove += self.AssociatedObject_MouseMove;
                return;
            }

            if (self == null)
            {
                return;
            }

            self.SizeChanged -= self.AssociatedObject_SizeChanged;
            self.MouseMove -= self.AssociatedObject_MouseMove;
            // A first style set after curves and a style were already stored re-hooks the curves
            // so they get fresh converters.
            var fieldChanged = e.OldValue == null && self.Curves != null && self._style != null;
            if (fieldChanged)
            {
                self.UnregisterCurveShapes();
                self.RegisterCurveShapes();
            }
            // Xmax and Xmin are written before the span is computed from them, so the span and C1
            // and C2 always reflect the new bounds.
            ActionIfChanged(self.Xmax, value.FrequencyAxis.LogMax, v =>
            {
                self.Xmax = v;
                fieldChanged = true;
            });
            ActionIfChanged(self.Xmin, value.FrequencyAxis.LogMin, v =>
            {
                self.Xmin = v;
                fieldChanged = true;
            });
            ActionIfChanged(self.XmaxXminDiff, self.Xmax - self.Xmin, v =>
            {
                self.XmaxXminDiff = v;
                self.CalcC1();
                self.CalcC2();
                fieldChanged = true;
            });


            // Same pattern for gain: the bounds first, then the span and C3.
            ActionIfChanged(self.Ymax, value.MagnitudeAxis.Max, v =>
            {
                self.Ymax = v;
                fieldChanged = true;
            });
            ActionIfChanged(self.Ymin, value.MagnitudeAxis.Min, v =>
            {
                self.Ymin = v;
                fieldChanged = true;
            });
            ActionIfChanged(self.YMaxYminDiff, self.Ymax - self.Ymin, v =>
            {
                self.YMaxYminDiff = v;
                self.CalcC3();
                fieldChanged = true;
            });
            // The new style must be stored before Redraw, because DrawGraphPaper reads the axis
            // marks from _style.
            self.SetStyle(value);
            if (fieldChanged)
            {
                self.Redraw();
            }
            self.SizeChanged += self.AssociatedObject_SizeChanged;
            self.MouseMove += self.AssociatedObject_MouseMove;
        }

        public ChartStyleInfo ChartStyle
        {
            get => (ChartStyleInfo) GetValue(ChartStyleProperty);
            set => SetValue(ChartStyleProperty, value);
        }

        /// <summary>
        /// Lays out the inner canvas inside this control and draws the border, the gridlines and
        /// the axis labels. Magnitude labels go to the right of the plot and frequency labels below
        /// it.
        /// </summary>
        private void DrawGraphPaper_ResponseRightmost()
        {
            if (_style == null)
            {
                return;
            }

            // Both X bounds at 0 means no style bounds have been applied yet, and the mapping
            // would be meaningless.
            if (Xmin == 0.0 && Xmax == 0.0)
            {
                return;
            }

            lock (_chartCanvas.Children.SyncRoot)
            {
                var imageIndex = 0;

                // The first frequency label is centred on the left edge, so half its width plus 1
                // px keeps it from being clipped.
                _leftOffset = 1 + _style.FrequencyAxis.FirstMark.HalfSize.Width;
                // The magnitude labels sit at the right, so the inset is the wider of the label
                // column and half the last mark, plus 17 px of padding.
                _rightOffset = 17 + Math.Max(_style.MagnitudeAxis.MaxWidth,
                                   _style.MagnitudeAxis.LastMark.HalfSize.Width);
                _dragLeftOffset = _rightOffset - _leftOffset;
                SetLeft(_chartCanvas, _leftOffset);
                _bottomOffset = _style.FrequencyAxis.MaxHeight;
                // Anchoring from the bottom leaves room for the frequency labels plus the handle
                // margin below the plot.
                SetBottom(_chartCanvas, _bottomOffset + MarginForBellCurveHandle);

                var widthAlteried = false;
                // For example, an 800 px wide control with insets of 16 and 57 gives a plot 727 px
                // wide. Math.Abs keeps the size non-negative when the control is narrower than its
                // insets.
                ActionIfChanged(_absChartCanvasWidth, Math.Abs(_textCanvas.ActualWidth - _leftOffset - _rightOffset), newWidth =>
                {
                    widthAlteried = true;
                    _absChartCanvasWidth = newWidth;
                    _chartCanvas.Width = _absChartCanvasWidth;
                    CalcC1();
                    CalcC2();
                });
                var heightAlteried = false;
                // Height takes off the frequency label band, half the last frequency mark, and 40
                // px of handle margin at both the top and the bottom.
                ActionIfChanged(_absChartCanvasHeight, Math.Abs(_textCanvas.ActualHeight - _bottomOffset - _style.FrequencyAxis.LastMark.HalfSize.Height - DoubleMarginForBellCurveHandle), newHeight =>
                {
                    heightAlteried = true;
                    _absChartCanvasHeight = newHeight;
                    _chartCanvas.Height = _absChartCanvasHeight;
                    CalcC3();
                    CalcC3();
                });
                if (heightAlteried || widthAlteried)
                    _chartRectangle = new Rect(0, 0, _absChartCanvasWidth, _absChartCanvasHeight);

                var borderRectangle = new System.Windows.Shapes.Rectangle
                {
                    Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                    Stroke = _chartBorderBrush,
                    Width = _absChartCanvasWidth,
                    Height = _absChartCanvasHeight,
                    SnapsToDevicePixels = true,
                    UseLayoutRounding = true,
                    StrokeThickness = 1

                };

                _chartCanvas.Children.Add(borderRectangle);
                SetZIndex(borderRectangle, _borderRectangleZOrder);

                if (_style.MagnitudeAxis.ShowMajorMarks)
                {
                    // Horizontal gridlines run across the full X range at each magnitude mark; the
                    // 0 dB line, found with an epsilon comparison, is drawn thicker.
                    foreach (var markInfo in _style.MagnitudeAxis.MajorMarks)
                    {
                        var normalizedStart = NormalizePoint(new Point(Xmin, markInfo.Position));
                        var normalizedStop = NormalizePoint(new Point(Xmax, markInfo.Position));

                        var isMainMark = _epsilonSvc.NearlyEquals(markInfo.Position, 0);
                        var majorLine = new System.Windows.Shapes.Line
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Stroke = _majorGridLinesBrush.Clone(),
                            StrokeThickness = isMainMark
                                ? _majorGridLineStrokeThickness
                                : _majorGridLineStrokeThicknessDelta,
                            SnapsToDevicePixels = true,
                            UseLayoutRounding = true,
                            ToolTip = markInfo.LabelText,
                            X1 = normalizedStart.X,
                            Y1 = normalizedStart.Y,
                            X2 = normalizedStop.X,
                            Y2 = normalizedStop.Y
                        };
                        _chartCanvas.Children.Add(majorLine);
                        SetZIndex(majorLine, Int32.MinValue);

                        var textPoint = NormalizePoint(new Point(Xmin, markInfo.Position));

                        var textBlock = new TextBlock
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Text = markInfo.LabelText,
                            Foreground = _chartTextBrush,
                            MinWidth = _style.MagnitudeAxis.MaxWidth,
                            TextAlignment = TextAlignment.Right,
                            SnapsToDevicePixels = true,
                            UseLayoutRounding = true
                        };
                        _textCanvas.Children.Add(textBlock);

                        // Labels start just past the plot's right edge, offset by half the widest
                        // magnitude mark.
                        SetLeft(textBlock, _absChartCanvasWidth + _style.MagnitudeAxis.LastMark.HalfSize.Width);
                        // The inner canvas's top lies at the last frequency mark's half height
                        // plus 40 within this control. Adding 40 to the line's Y therefore puts
                        // the label's top that half height above its gridline.
                        SetTop(textBlock,
                            textPoint.Y + MarginForBellCurveHandle);
                        SetZIndex(textBlock, markInfo.Position == 0 ? _zeroXAxisZorder : Int32.MinValue);
                    }
                }

                // The policy chosen by style name draws the style's minor frequency gridlines
                // through NormalizePoint.
                _showMinorAxesPolicies[_style.Name].Apply(_style, Xmin, NormalizePoint);

                if (_style.MagnitudeAxis.ShowMinorMarks)
                {
                    foreach (var markInfo in _style.MagnitudeAxis.MinorMarks)
                    {
                        var normalizedStart = NormalizePoint(new Point(Xmin, markInfo.Position));
                        var normalizedStop = NormalizePoint(new Point(Xmax, markInfo.Position));
                        var minorLine = new System.Windows.Shapes.Line
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Stroke = _minorGridLinesBrush.Clone(),
                            StrokeThickness = _minorGridLineStrokeThickness,
                            SnapsToDevicePixels = true,
                            UseLayoutRounding = true,
                            ToolTip = markInfo.LabelText,
                            X1 = normalizedStart.X,
                            Y1 = normalizedStart.Y,
                            X2 = normalizedStop.X,
                            Y2 = normalizedStop.Y
                        };
                        _chartCanvas.Children.Add(minorLine);
                        SetZIndex(minorLine, Int32.MinValue);
                    }
                }

                if (_style.FrequencyAxis.ShowMajorMarks)
                {
                    // Vertical gridlines span Ymin to Ymax at each mark's log10 position; labels
                    // are centred under them.
                    foreach (var markInfo in _style.FrequencyAxis.MajorMarks)
                    {
                        var normalizedStart = NormalizePoint(new Point(markInfo.LogPosition, Ymin));
                        var normalizedStop = NormalizePoint(new Point(markInfo.LogPosition, Ymax));
                        var majorLine = new System.Windows.Shapes.Line
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Stroke = _majorGridLinesBrush.Clone(),
                            StrokeThickness = _majorGridLineStrokeThickness,
                            SnapsToDevicePixels = true,
                            UseLayoutRounding = true,
                            ToolTip = markInfo.LabelText,
                            X1 = normalizedStart.X,
                            Y1 = normalizedStart.Y,
                            X2 = normalizedStop.X,
                            Y2 = normalizedStop.Y
                        };

                        var startPoint = NormalizePoint(new Point(markInfo.LogPosition, Ymin));
                        var textBlock = new TextBlock
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Text = markInfo.LabelText,
                            Foreground = _chartTextBrush
                        };
                        // The label is centred on the line: the left inset converts to this
                        // control's coordinates, and half the label width is taken off.
                        var x = _leftOffset + startPoint.X - markInfo.HalfSize.Width;
                        var y = (startPoint.Y) + markInfo.HalfSize.Height + MarginForBellCurveHandle;
                        var rect = new Rect(x, y, textBlock.Width, textBlock.Height);
                        // Labels are added only for marks at or below 20000, but the gridline is
                        // drawn for every mark.
                        if (markInfo.Position <= 20000)
                        {
                            _textCanvas.Children.Add(textBlock);
                            SetZIndex(textBlock, Int32.MinValue);
                            Canvas.SetLeft(textBlock, x);
                            Canvas.SetTop(textBlock, y);
                        }

                        _chartCanvas.Children.Add(majorLine);
                        SetZIndex(majorLine, Int32.MinValue);
                    }
                }

                if (_style.FrequencyAxis.ShowMinorMarks)
                {
                    foreach (var markInfo in _style.FrequencyAxis.MinorMarks)
                    {
                        var normalizedStart = NormalizePoint(new Point(markInfo.LogPosition, Ymin));
                        var normalizedStop = NormalizePoint(new Point(markInfo.LogPosition, Ymax));
                        var minorLine = new System.Windows.Shapes.Line
                        {
                            Uid = string.Format(GraphPaperElementKeyFormat, imageIndex),
                            Stroke = _minorGridLinesBrush.Clone(),
                            StrokeThickness = _minorGridLineStrokeThickness,
                            SnapsToDevicePixels = true,
                            UseLayoutRounding = true,
                            ToolTip = markInfo.LabelText,
                            X1 = normalizedStart.X,
                            Y1 = normalizedStart.Y,
                            X2 = normalizedStop.X,
                            Y2 = normalizedStop.Y
                        };
                        _chartCanvas.Children.Add(minorLine);
                        SetZIndex(minorLine, Int32.MinValue);
                    }
                }
            }
        }

        /// <summary>
        /// Maps (log10 frequency, gain) to pixels in the inner canvas. For example, with Xmin =
        /// 1.301 and C2 = 200, log 3 (1 kHz) gives X = 339.8; with H = 300, Ymin = -15 and C3 = 10,
        /// 6 dB gives Y = 300 - 210 = 90.
        /// </summary>
        private Point NormalizePoint(Point realWorldPoint)
        {
            var newPoint = new Point
            {
                X = (realWorldPoint.X - Xmin) * C2,
                Y = _absChartCanvasHeight - ((realWorldPoint.Y - Ymin) * C3)
            };
            return newPoint;
        }

        /// <summary>
        /// Only stores the style; the bounds and constants are updated in OnChartStylePropChanged.
        /// </summary>
        private void SetStyle(ChartStyleInfo styleInfo)
        {
            _style = styleInfo;
        }

        /// <summary>
        /// An Add re-runs RegisterCurveShapes over the whole collection. Remove, Replace, Move and
        /// Reset change nothing here, and any other action value throws.
        /// </summary>
        private void Graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    RegisterCurveShapes();
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Redraws only when the actual size differs from the last one seen, so repeated size
        /// events for the same size are ignored.
        /// </summary>
        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var eqGraphChart = ((EqGraphChart) sender);
            var invalidate = (_pW != eqGraphChart.ActualWidth) || (_pH != eqGraphChart.ActualHeight);
            if (!invalidate)
            {
                return;
            }
            _pW = eqGraphChart.ActualWidth;
            _pH = eqGraphChart.ActualHeight;
            Redraw();
        }

        /// <summary>
        /// A WPF element can have only one parent panel, so it is detached before being added to
        /// another one, which would otherwise throw.
        /// </summary>
        private static void DisconnectFromParent(FrameworkElement element)
        {
            if (element.Parent is Panel parent)
            {
                parent.Children.Remove(element);
            }
        }

        /// <summary>
        /// Rebuilds all content: it clears the inner canvas and the labels, draws the graph paper,
        /// adds each curve's shape, adds the labels of curves with a positive frequency, and
        /// re-adds the handles last.
        /// </summary>
        private void Redraw()
        {
            _chartCanvas.Children.Clear();
            // Index 0 is the inner canvas, which Init added first, so only the axis labels after
            // it are removed.
            _textCanvas.Children.RemoveRange(1, _textCanvas.Children.Count - 1);
            DrawGraphPaper_ResponseRightmost();

            if (Curves == null)
            {
                return;
            }

            lock (_chartCanvas.Children.SyncRoot)
            {
                foreach (var responseCurveBase in Curves)
                {
                    // Each curve recomputes its shape with the current scale before it is added.
                    responseCurveBase.Normalize();
                    DisconnectFromParent(responseCurveBase.Curve);
                    _chartCanvas.Children.Add(responseCurveBase.Curve);
                }

                foreach (var responseCurveBase in Curves)
                {
                    switch (responseCurveBase)
                    {
                        // The positive-frequency guards keep Log10 in Reposition away from 0 and
                        // negative inputs.
                        case BellCurveViewModel bll when bll.Frequency > 0:
                            {
                                DisconnectFromParent(bll.CurveLabel);
                                _chartCanvas.Children.Add(bll.CurveLabel);
                                Reposition(bll.CurveLabel, bll.Frequency, bll.IsAllPassFilterMode ? 0 : bll.Gain);
                                break;
                            }
                        case InputHighPassCurveViewModel hp when hp.Frequency > 0:
                            {
                                var frequency = hp.IsOut ? 20.2 : hp.Frequency;
                                DisconnectFromParent(hp.CurveLabel);
                                _chartCanvas.Children.Add(hp.CurveLabel);
                                Reposition(hp.CurveLabel, hp.Frequency, 0);
                                break;
                            }
                        case LowShelfEqCurveViewModel ls when ls.Frequency > 0:
                            {
                                DisconnectFromParent(ls.CurveLabel);
                                _chartCanvas.Children.Add(ls.CurveLabel);
                                Reposition(ls.CurveLabel, ls.Frequency, ls.Gain);
                                break;
                            }
                        case HighShelfEqCurveViewModel hs when hs.Frequency > 0:
                            {
                                DisconnectFromParent(hs.CurveLabel);
                                _chartCanvas.Children.Add(hs.CurveLabel);
                                Reposition(hs.CurveLabel, hs.Frequency, hs.Gain);
                                break;
                            }
                        case InputFirHighShelfEqCurveViewModel next when next.Frequency > 0:
                            {
                                DisconnectFromParent(next.CurveLabel);
                                _chartCanvas.Children.Add(next.CurveLabel);
                                Reposition(next.CurveLabel, next.Frequency, next.Gain);
                                break;
                            }
                        case XOverCurveViewModel xover:
                            {
                                var hp = xover.HighPass;
                                if (hp.Frequency > 0)
                                {
                                    var frequency = hp.IsOut ? 20.2 : hp.Frequency;
                                    DisconnectFromParent(hp.CurveLabel);
                                    _chartCanvas.Children.Add(hp.CurveLabel);
                                    Reposition(hp.CurveLabel, hp.Frequency, 0);
                                }

                                var lp = xover.LowPass;
                                if (lp.Frequency > lp.MaxResponse)
                                {
                                    var frequency = lp.IsOut ? lp.MaxResponse : lp.Frequency;
                                    DisconnectFromParent(lp.CurveLabel);
                                    _chartCanvas.Children.Add(lp.CurveLabel);
                                    Reposition(lp.CurveLabel, lp.Frequency, 0);
                                }

                                break;
                            }
                    }
                }

                var allDragableText = _chartCanvas.Children.OfType<CurveDragHandleLabel>().ToList();
                // Handles are re-added hidden at the idle z-index with their DataContext cleared;
                // a show method makes one visible when its curve asks.
                _allDragHandles.ForEach(dragHandle =>
                {
                    dragHandle.Visibility = Visibility.Hidden;
                    DisconnectFromParent(dragHandle);
                    _chartCanvas.Children.Add(dragHandle);
                    dragHandle.DataContext = null;
                    SetZIndex(dragHandle, _draggablesStartZOrder);
                });
            }

            // The policy receives the plot rectangle last computed in DrawGraphPaper.
            _paramsPositionPolicy.SetRegion(_chartRectangle);
        }

        /// <summary>
        /// Wires drag handling for every handle. Mouse-down records the grab point and runs the
        /// handle's action, move applies the restraint and updates the curve, and mouse-up ends the
        /// drag.
        /// </summary>
        private void PrepareCurveRestraints()
        {
            _dragStart = null;
            _movementRestraint = DisabledRestraint;

            MouseButtonEventHandler mouseDown = (sender, args) =>
            {
                var el = (UIElement)sender;
                // The grab point is relative to the handle, which is what the restraints subtract
                // from the pointer's canvas position.
                _dragStart = args.GetPosition(el);
                _mouseDownActions[el].Invoke(el, args);
            };
            MouseButtonEventHandler mouseUp = (sender, args) =>
            {
                var el = (UIElement)sender;
                _dragStart = null;
                el.ReleaseMouseCapture();
                _movementRestraint = DisabledRestraint;
                // A zero pointer releases the cursor confinement set by SetClipTegion at
                // mouse-down.
                ClipCursor(IntPtr.Zero);
                ShowMoveableCurveLabels();
                Cursor = Cursors.Arrow;
                // The released handle is hidden; it appears again when its curve next asks for it.
                if (sender is IDragHandleControl)
                {
                    ((UserControl)sender).Visibility = Visibility.Hidden;
                }
            };

            MouseEventHandler move = (sender, args) =>
            {
                // Moves count only during a drag with the left button held.
                if (_dragStart == null || args.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                var el = (UIElement)sender;
                var position = args.GetPosition(_chartCanvas);

                // The restraint moves the handle element first; the offset then shifts the point
                // sent to the curve to the handle's centre.
                _movementRestraint((UserControl)el, ref position);
                position.Offset(_cursorPosOffsetInDragHandleCircle.X, _cursorPosOffsetInDragHandleCircle.Y);

                if (sender is BellCurveDragHandle bell)
                {
                    switch (_bellCurveHandle.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Free:
                            bell.AssociatedCurve.Update(_pointToWorldSpaceConverter.Invoke(position));
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                // Horizontal keeps the curve's current gain and changes only
                                // frequency.
                                pointToWorldSpace.Y = bell.Gain;
                                bell.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                        case Movement.Vertical:
                            {
                                // Vertical subtracts the grab point's distance from the handle's
                                // middle before converting; frequency is then held at its current
                                // value.
                                position.Y -= (_dragStart.Value.Y - _bellCurveHandle.ActualHeight / 2);
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.X = bell.Frequency;
                                bell.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                    }
                }
                else if (sender is LowShelfCurveDragHandle lowShelf)
                {
                    switch (_lowShelfCurveHandle.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Free:
                            lowShelf.AssociatedCurve.Update(_pointToWorldSpaceConverter.Invoke(position));
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.Y = lowShelf.Gain;
                                lowShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                        case Movement.Vertical:
                            {
                                position.Y -= (_dragStart.Value.Y - _lowShelfCurveHandle.ActualHeight / 2);
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.X = lowShelf.Frequency;
                                lowShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                    }
                }
                else if (sender is HighShelfCurveDragHandle highShelf)
                {
                    switch (_highShelfCurveHandle.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Free:
                            highShelf.AssociatedCurve.Update(_pointToWorldSpaceConverter.Invoke(position));
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.Y = highShelf.Gain;
                                highShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                        case Movement.Vertical:
                            {
                                position.Y -= (_dragStart.Value.Y - _highShelfCurveHandle.ActualHeight / 2);
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.X = highShelf.Frequency;
                                highShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                    }
                }
                else if (sender is InputFirHighShelfDragHandle nextLowShelf)
                {
                    switch (nextLowShelf.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Free:
                            nextLowShelf.AssociatedCurve.Update(_pointToWorldSpaceConverter.Invoke(position));
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.Y = nextLowShelf.Gain;
                                nextLowShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                        case Movement.Vertical:
                            {
                                position.Y -= (_dragStart.Value.Y - nextLowShelf.ActualHeight / 2);
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                pointToWorldSpace.X = nextLowShelf.Frequency;
                                nextLowShelf.AssociatedCurve.Update(pointToWorldSpace);
                                break;
                            }
                    }
                }
                else if (sender is InputHighPassDragHandle highPass)
                {
                    switch (_inputHighPassCurveHandle.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                // Filter handles call the two-argument Update with the converted
                                // frequency and a zero in the other slot; each filter kind uses
                                // its own slot order.
                                highPass.AssociatedCurve.Update(0, pointToWorldSpace.X);
                                break;
                            }
                        case Movement.Vertical:
                            break;
                    }
                }
                else if (sender is XoverHighPassDragHandle xoverHighPass)
                {
                    switch (xoverHighPass.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                xoverHighPass.AssociatedCurve.Update(pointToWorldSpace.X, 0);
                                break;
                            }
                        case Movement.Vertical:
                            break;
                    }
                }
                else if (sender is XoverLowPassDragHandle xoverLowPass)
                {
                    switch (xoverLowPass.Movement)
                    {
                        case Movement.Fixed:
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                xoverLowPass.AssociatedCurve.Update(pointToWorldSpace.X, 0);
                                break;
                            }
                        case Movement.Vertical:
                            break;
                    }
                }
                else if (sender is BellCurveAllPassFilterDragHandle bAfp)
                {
                    switch (bAfp.Movement)
                    {
                        case Movement.Fixed:
                        case Movement.Vertical:
                            break;
                        case Movement.Horizontal:
                            {
                                var pointToWorldSpace = _pointToWorldSpaceConverter.Invoke(position);
                                bAfp.AssociatedCurve.Update(pointToWorldSpace.X, 0);
                                break;
                            }
                    }
                }
            };


            // Binds the three shared handlers to one element.
            Action<UIElement> freeDrag = element =>
            {
                element.MouseDown += mouseDown;
                element.MouseMove += move;
                element.MouseUp += mouseUp;
            };

            _dragStart = new Point(_bellCurveHandle.Width, _bellCurveHandle.Height);

            _allDragHandles.ForEach(i => freeDrag(i));
        }

        /// <summary>
        /// Moves the handle only sideways, so the grab point stays under the pointer's X.
        /// </summary>
        private void HorizontalRestraint(UIElement e, ref Point p)
        {
            Canvas.SetLeft(e, p.X - _dragStart.Value.X);
        }


        /// <summary>
        /// Moves the handle only vertically, keeping the grab point under the pointer's Y.
        /// </summary>
        private void VerticalRestraint(UIElement e, ref Point p)
        {
            Canvas.SetTop(e, p.Y - _dragStart.Value.Y);
        }

        /// <summary>
        /// Follows the pointer on both axes but stops at the left and top limits. For example, with
        /// a half height of 12 the handle's top never goes above -12, half the handle beyond the
        /// plot's top edge.
        /// </summary>
        private void FreeRestraint(UIElement e, ref Point p)
        {
            var offsetX = p.X - _dragStart.Value.X;
            var offsetY = p.Y - _dragStart.Value.Y;

            var maxTop = -_handleHalfDim.HalfHeight;
            var minLeft = -_dragLeftOffset - _handleHalfDim.HalfWidth / 2;

            var adjustedLeft = offsetX < minLeft ? minLeft : offsetX;
            Canvas.SetLeft(e, adjustedLeft);

            var adjustedTop = offsetY < maxTop ? maxTop : offsetY;
            Canvas.SetTop(e, adjustedTop);
        }

        /// <summary>
        /// Used for Fixed mode and between drags, so the handle stays where it is.
        /// </summary>
        private void DisabledRestraint(UIElement e, ref Point p)
        {

        }

        /// <summary>
        /// Creates the inner canvas and the basic mouse handlers once per instance. UnloadChart
        /// resets the flag, so a later call rebuilds them.
        /// </summary>
        private void Init(EqGraphChart eqGraphChart)
        {
            if (eqGraphChart._isInitialised)
            {
                return;
            }

            eqGraphChart._epsilonSvc = new DoubleEpsilonService();

            // Stub converter that returns (0,0) until RegisterCurveShapes builds the real one.
            eqGraphChart._pointToWorldSpaceConverter = p => default;

            eqGraphChart._textCanvas = eqGraphChart;

            eqGraphChart._chartCanvas = new Canvas
            {
                Background = eqGraphChart.Background,
                Visibility = Visibility.Visible,
                ClipToBounds = eqGraphChart.ClipToBounds
            };

            // Added first so it is child 0, the index that Redraw's RemoveRange leaves in place.
            eqGraphChart.Children.Add(eqGraphChart._chartCanvas);

            eqGraphChart.MouseMove += AssociatedObject_MouseMove;
            eqGraphChart.MouseEnter += AssociatedObject_MouseEnter;
            eqGraphChart.MouseLeave += AssociatedObject_MouseLeave;
            eqGraphChart._isInitialised = true;
        }

        /// <summary>
        /// Leaving the chart hides every curve label and handle.
        /// </summary>
        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            var allDragableText = _chartCanvas.Children.OfType<CurveDragHandleLabel>().ToList();
            allDragableText.ForEach(i => i.Visibility = Visibility.Hidden);
            _allDragHandles?.ForEach(i => i.Visibility = Visibility.Hidden);
        }

        /// <summary>
        /// Entering the chart shows the labels of visible, draggable curves.
        /// </summary>
        private void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            var allDragableText = _chartCanvas.Children.OfType<CurveDragHandleLabel>().Where(i=>i.AssociatedCurve.IsVisible && i.IsDragable).ToList();
            allDragableText.ForEach(i =>
            {
                i.Visibility = Visibility.Visible;
                SetZIndex(i, _draggablesStartZOrder);
            });
        }

        private void EqGraphChart_Unloaded(object sender, RoutedEventArgs e)
        {
            UnloadChart(this);
        }
        /// <summary>
        /// Detaches all handlers and the curve subscriptions, removes every child including the
        /// inner canvas, and clears the init flag so Init builds a new inner canvas next time.
        /// </summary>
        public static void UnloadChart(EqGraphChart eqGraphChart)
        {
            if (eqGraphChart.Curves != null)
            {
                eqGraphChart.Curves.CollectionChanged -= eqGraphChart.Graphs_CollectionChanged;
            }
            eqGraphChart.MouseEnter -= eqGraphChart.AssociatedObject_MouseEnter;
            eqGraphChart.MouseLeave -= eqGraphChart.AssociatedObject_MouseLeave;
            eqGraphChart.SizeChanged -= eqGraphChart.AssociatedObject_SizeChanged;
            eqGraphChart.MouseMove -= eqGraphChart.AssociatedObject_MouseMove;
            eqGraphChart.UnregisterCurveShapes();
            eqGraphChart._chartCanvas.Children.Clear();
            eqGraphChart.Children.Clear();
            eqGraphChart.Unloaded -= eqGraphChart.EqGraphChart_Unloaded;
            eqGraphChart._isInitialised = false;
        }



        /// <summary>
        /// The restraint gets the pointer position by reference; the restraints in this class only
        /// read it.
        /// </summary>
        private delegate void RestraintDelegate(UserControl control, ref Point point);

        /// <summary>
        /// Confines the cursor to this control's bounds in screen pixels during a drag.
        /// System.Drawing.Rectangle's four ints are laid out like the Win32 RECT, so the right and
        /// bottom edges passed in its width and height slots reach ClipCursor as right and bottom.
        /// </summary>
        private void SetClipTegion()
        {
            var sa = _textCanvas.PointToScreen(new Point(0, 0));

            var sb = _textCanvas.PointToScreen(new Point(_textCanvas.ActualWidth, _textCanvas.ActualHeight));

            var rect = new System.Drawing.Rectangle((int)sa.X, (int)sa.Y, (int)sb.X, (int)sb.Y);
            ClipCursor(ref rect);
        }

        /// <summary>
        /// Win32 call that confines the cursor to a screen rectangle; the IntPtr overload with zero
        /// lifts the confinement.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void ClipCursor(ref System.Drawing.Rectangle rect);

        [DllImport("user32.dll")]
        private static extern void ClipCursor(IntPtr rect);

        /// <summary>
        /// Log units per pixel, used by the world-space converter. A zero canvas width gives
        /// infinity.
        /// </summary>
        private void CalcC1()
        {
            C1 = XmaxXminDiff / _chartCanvas.Width;
        }

        /// <summary>
        /// Pixels per log unit, used by NormalizePoint. A zero span gives infinity.
        /// </summary>
        private void CalcC2()
        {
            C2 = _chartCanvas.Width / XmaxXminDiff;
        }

        /// <summary>
        /// Pixels per gain unit. A zero gain span gives infinity.
        /// </summary>
        private void CalcC3()
        {
            C3 = _chartCanvas.Height / YMaxYminDiff;
        }

        /// <summary>
        /// Rebuilds the brushes and the drawing on the control's dispatcher, so the theme event may
        /// be raised from any thread.
        /// </summary>
        private void OnThemeChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                ResolveThemeBrushes();
                Redraw();
            });
        }

        /// <summary>
        /// Uses the themed brush when the resource exists, or light grey at low opacity otherwise.
        /// Frozen brushes cannot change afterwards, so each gridline clones its own copy.
        /// </summary>
        private void ResolveThemeBrushes()
        {
            if (TryFindResource("ChartMajorGridLineBrush") is SolidColorBrush major)
            {
                _majorGridLinesBrush = major.Clone();
                _majorGridLinesBrush.Freeze();
            }
            else
            {
                _majorGridLinesBrush = Brushes.LightGray.Clone();
                _majorGridLinesBrush.Opacity = 0.3;
                _majorGridLinesBrush.Freeze();
            }

            if (TryFindResource("ChartMinorGridLineBrush") is SolidColorBrush minor)
            {
                _minorGridLinesBrush = minor.Clone();
                _minorGridLinesBrush.Freeze();
            }
            else
            {
                _minorGridLinesBrush = Brushes.LightGray.Clone();
                _minorGridLinesBrush.Opacity = 0.1;
                _minorGridLinesBrush.Freeze();
            }

            // A missing or non-brush resource falls back to white for the border and the text.
            _chartBorderBrush = TryFindResource("ChartBorderBrush") as Brush ?? Brushes.White;
            _chartTextBrush = TryFindResource("ChartTextBrush") as Brush ?? Brushes.White;
        }
    }
}
