/*
 * Bundles one curve's color with its opacity settings and turns them into WPF brushes on demand:
 * each property getter calls the shared BrushFactory with the stored color and one opacity, so
 * every read asks the factory for a brush rather than returning a cached one. Stroke and
 * grab-handle brushes use a single opacity value from the stroke or grab-handle configuration. The
 * inner-fill properties pass a whole OpacityConfig plus two numbers to the factory's gradient
 * methods. All inputs are set in the constructor and never change afterwards.
 */
namespace Daltetia.Tune.Charting.Providers
{
    using System.Diagnostics;
    using System.Windows.Media;

    using Daltetia.Tune.Charting.Config;

    /// <summary>
    /// The debugger shows Info, which pairs the id given to the constructor with the runtime type
    /// name.
    /// </summary>
    [DebuggerDisplay("{Info}")]
    sealed class EqCurveColors :
        IEqCurveColors
    {
        private readonly string _id;

        private readonly CurveColorConfig _color;

        private readonly BrushFactory _factory;

        private readonly OpacityConfig _inputFocusFillOpacity;

        private readonly OpacityConfig _restingFillOpacity;

        private readonly GrabHandleOpacityConfiguration _grabHandleOpacityConfiguration;

        private readonly CurveStrokeOpacityConfiguration _curveStrokeOpacityConfiguration;

        public EqCurveColors(string id,
                                CurveColorConfig color,
                                OpacityConfig inputFocusFillOpacity,
                                OpacityConfig restingFillOpacity,
                                BrushFactory factory,
                                GrabHandleOpacityConfiguration grabHandleOpacityConfiguration,
                                CurveStrokeOpacityConfiguration curveStrokeOpacityConfiguration)
        {
            this._id = id;
            this._color = color;
            this._factory = factory;
            this._inputFocusFillOpacity = inputFocusFillOpacity;
            this._restingFillOpacity = restingFillOpacity;
            this._grabHandleOpacityConfiguration = grabHandleOpacityConfiguration;
            this._curveStrokeOpacityConfiguration = curveStrokeOpacityConfiguration;
        }

        /// <summary>
        /// Used for display only: an id of "high pass" gives "high pass [", then this type's full
        /// name, then "]".
        /// </summary>
        public string Info
        {
            get { return this._id + " [" + this.GetType().FullName + "]"; }
        }

        public SolidColorBrush RestingStroke
        {
            get { return this._factory.ToBrush(this._color, this._curveStrokeOpacityConfiguration.Resting); }
        }

        public SolidColorBrush InputFocusStroke
        {
            get { return this._factory.ToBrush(this._color, this._curveStrokeOpacityConfiguration.InputFocus); }
        }

        public SolidColorBrush GrabHandleStroke
        {
            get { return this._factory.ToBrush(this._color, this._grabHandleOpacityConfiguration.StrokeOpacity); }
        }

        public SolidColorBrush GrabHandleFill
        {
            get { return this._factory.ToBrush(this._color, this._grabHandleOpacityConfiguration.FillOpacity); }
        }

        public LinearGradientBrush PositiveHighlightedInnerFill
        {
            // Positive and negative fills differ only in the order of the two numbers passed to
            // the vertical gradient (1,0 versus 0,1); highlighted fills use the input-focus fill
            // opacity.
            get { return this._factory.ToVerticalLinearGradientBrush(this._color, 1, 0, this._inputFocusFillOpacity); }
        }

        public LinearGradientBrush NegativeHighlightedInnerFill
        {
            get { return this._factory.ToVerticalLinearGradientBrush(this._color, 0, 1, this._inputFocusFillOpacity); }
        }

        public LinearGradientBrush LeftHandHighlightedInnerFill
        {
            // The left- and right-hand fills both pass 0,1 and differ only in which horizontal
            // gradient method the factory runs.
            get { return this._factory.ToHorizontalLeftLinearGradientBrush(this._color, 0, 1, this._inputFocusFillOpacity); }
        }

        public LinearGradientBrush RightHandHighlightedInnerFill
        {
            get { return this._factory.ToHorizontalRightLinearGradientBrush(this._color, 0, 1, this._inputFocusFillOpacity); }
        }

        public LinearGradientBrush PositiveRestingInnerFill
        {
            // Resting fills mirror the highlighted pair above but take the resting fill opacity
            // instead.
            get { return this._factory.ToVerticalLinearGradientBrush(this._color, 1, 0, this._restingFillOpacity); }
        }

        public LinearGradientBrush NegativeRestingInnerFill
        {
            get { return this._factory.ToVerticalLinearGradientBrush(this._color, 0, 1, this._restingFillOpacity); }
        }
    }
}
