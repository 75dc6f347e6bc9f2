/*
 * Handle label that adds MouseEnter subscription helpers able to reach the UI thread. Construction
 * paints both shapes and selects the circle. HandleShape and Visibility both pass through SetStyle
 * to show the shape matching the stored style. Adding a handler waits for the UI thread, while
 * removing one from another thread is only queued.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Daltetia.Tune.Charting.Curves;
using Application = System.Windows.Application;
using Path = System.Windows.Shapes.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Class to represent all drag handle labels
    /// </summary>
    public partial class CurveDragHandleLabel : UserControl
    {
        private readonly ResponseCurveBase _associatedCurve;
        private DragHandleShape _style;
        private bool _isDragable;

        internal CurveDragHandleLabel(ResponseCurveBase associatedCurve, IEqCurveColors colors)
        {
            InitializeComponent();
            Application.Current.Dispatcher.Invoke(() =>
            {
                Circle.Fill = colors.GrabHandleFill;
                Circle.Stroke = colors.GrabHandleStroke;
                Square.Fill = colors.GrabHandleFill;
                Square.Stroke = colors.GrabHandleStroke;
                _style = DragHandleShape.Circle;
                SetStyle();
            });
            _associatedCurve = associatedCurve;
            // Setting the curve as data context lets markup bindings read from it.
            DataContext = associatedCurve;
            _isDragable = true;
        }

        private void SetStyle()
        {
            Square.Visibility = _style == DragHandleShape.Square ? Visibility.Visible : Visibility.Hidden;
            Circle.Visibility = _style == DragHandleShape.Circle ? Visibility.Visible : Visibility.Hidden;
        }

        public DragHandleShape HandleShape
        {
            get => _style;
            // Invoke blocks the caller until the UI thread has stored the style and updated the
            // shapes, so reading HandleShape right afterwards returns the new value.
            set => Application.Current.Dispatcher.Invoke(() =>
            {
                _style = value;
                SetStyle();
            });
        }

        /// <summary>
        /// Subscription is synchronous, so the handler is attached when this returns.
        /// </summary>
        internal void AddMouseEnterHandler(MouseEventHandler handler) => Dispatcher.Invoke(() => MouseEnter += handler);
        internal void RemoveMouseEnterHandler(MouseEventHandler handler)
        {
            if (CheckAccess())
            {
                MouseEnter -= handler;
            }
            else
            {
                // Off the UI thread the removal is only queued, so the handler can still fire
                // before it runs.
                Dispatcher.InvokeAsync(() => MouseEnter -= handler);
            }
        }
        public ResponseCurveBase AssociatedCurve => _associatedCurve;

        public bool IsDragable
        {
            get => _isDragable;
            set => _isDragable = value;
        }

        /// <inheritdoc cref="IDragHandleControl"></inheritdoc>
        public new Visibility Visibility
        {
            get => base.Visibility;
            set
            {
                // This hides the base property rather than overriding it, so it runs only through
                // a CurveDragHandleLabel reference. Setting Visibility through a base type skips
                // the shape updates.
                if (value == Visibility.Hidden)
                {
                    Square.Visibility = value;
                    Circle.Visibility = value;
                }
                SetStyle();
                base.Visibility = value;
            }
        }

    }
}
