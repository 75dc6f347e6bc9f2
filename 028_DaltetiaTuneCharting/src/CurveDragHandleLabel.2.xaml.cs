/*
 * Drag-handle label tied to one response curve. It draws either a circle or a square handle in the
 * supplied colors and binds to the curve through its data context. The chosen shape is kept in one
 * field, and every change to it or to visibility ends in SetStyle, so only the matching shape is
 * shown.
 */
using Daltetia.Tune.Charting.Curves;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Daltetia.Tune.Charting
{
    /// <summary>
    /// Interaction logic for CurveDragHandleLabel.xaml
    /// </summary>
    public partial class CurveDragHandleLabel : UserControl
    {
        readonly ResponseCurveBase _associatedCurve;
        DragHandleShape _style;
        bool _isDragable;
        internal CurveDragHandleLabel(ResponseCurveBase associatedCurve, IEqCurveColors colors)
        {
            InitializeComponent();
            // The brushes and the starting circle shape are applied through the application
            // dispatcher synchronously, so they are in place before the constructor returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Circle.Fill = (Brush)colors.GrabHandleFill;
                Circle.Stroke = (Brush)colors.GrabHandleStroke;
                Square.Fill = (Brush)colors.GrabHandleFill;
                Square.Stroke = (Brush)colors.GrabHandleStroke;
                _style = DragHandleShape.Circle;
                SetStyle();
            });
            _associatedCurve = associatedCurve;
            // Bindings in the markup resolve against the curve.
            DataContext = associatedCurve;
            _isDragable = true;

        }


        private void SetStyle()
        {
            // Hidden rather than Collapsed keeps the unused shape's layout space.
            Square.Visibility =  (_style==DragHandleShape.Square)? Visibility.Visible: Visibility.Hidden;
            Circle.Visibility = (_style==DragHandleShape.Circle)? Visibility.Visible : Visibility.Hidden;
        }
        public DragHandleShape HandleShape
        {
            get { return _style; }
            set
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _style = value;
                    SetStyle();
                });
            }
        }
        public ResponseCurveBase AssociatedCurve => _associatedCurve;
        public bool IsDragable { get => _isDragable; set => _isDragable = value; }
        public new Visibility Visibility
        {
            get => base.Visibility;
            set
            {
                // Hiding clears both shapes, but SetStyle then shows the selected one again. It is
                // the control's own hidden state that keeps it off screen.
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
