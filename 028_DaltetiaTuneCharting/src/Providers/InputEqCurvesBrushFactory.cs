/*
 * Supplies the brushes for input EQ curves from a color configuration read once, in the
 * constructor, from the "input.curve.colors.xml" resource obtained through the base class. Each
 * Create method pairs a configured curve color with opacity entries found by matching keys in the
 * configuration's lists. It then either builds a brush directly or wraps everything in an
 * EqCurveColors for later brush creation. The sigma line brush first tries an application resource
 * and falls back to the configured color. Because the part is shared, one configuration and one
 * BrushFactory serve every importer in the same container.
 */
namespace Daltetia.Tune.Charting.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using Daltetia.Tune.Charting.Config;
    using Daltetia.Xml;

    [Export(typeof(IInputEqCurvesBrushFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class InputEqCurvesBrushFactory :
        EqCurvesBrushFactoryBase,
        IInputEqCurvesBrushFactory
    {
        private readonly InputCurveColors _colors;

        private readonly BrushFactory _factory;

        [ImportingConstructor]
        public InputEqCurvesBrushFactory(BrushFactory factory)
        {
            this._factory = factory;

            // Deserialization must finish inside the using block, since the stream is disposed at
            // its end.
            using (var stream = base.Fetch("input.curve.colors.xml"))
            {
                this._colors = XmlFile.Deserialize<InputCurveColors>(stream);
            }
        }

        public SolidColorBrush CreateSigmaLineBrush()
        {
            // With an Application, the resource lookup runs on its dispatcher thread, directly
            // when already there and through Invoke otherwise; without one, brush stays null.
            SolidColorBrush brush = Application.Current != null
                        ? Application.Current.Dispatcher.CheckAccess()
                            ? CreateSigmaLineBrushCore()
                            : Application.Current.Dispatcher.Invoke(new Func<SolidColorBrush>(CreateSigmaLineBrushCore))
                        : null;

            // A null lookup result, from either no Application or no SumCurveLineBrush resource,
            // falls back to the configured sigma line color at its input-focus stroke opacity;
            // First throws if no stroke opacity entry has the matching key.
            return brush ?? this._factory.ToBrush(this._colors.SigmaLine,
                                                  this._colors.CurveStrokesOpacity
                                                      .First(i => i.Key == this._colors.SigmaLine.CurveStrokeOpacity)
                                                      .InputFocus);
        }

        public SolidColorBrush CreateGroupSigmaLineBrush()
        {
            // Uses the group sigma line color but looks up the stroke opacity with the sigma
            // line's key, and skips the application resource.
            return this._factory.ToBrush(this._colors.GroupSigmaLine,
                                         this._colors.CurveStrokesOpacity
                                             .First(i => i.Key == this._colors.SigmaLine.CurveStrokeOpacity)
                                             .InputFocus);
        }

        public IEqCurveColors CreateBellBrushes(int index)
        {
            // index selects from Bells and must be valid for it; every key the bell names must
            // exist in its list, or First throws InvalidOperationException.
            return new EqCurveColors(string.Format("input bell #{0}", index),
                                     this._colors.Bells[index],
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.Bells[index].InputFocusOpacityFill),
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.Bells[index].RestingOpacityFill),
                                     this._factory,
                                     this._colors.GrabHandlesOpacity.First(i => i.Key == this._colors.Bells[index].GrabHandleOpacity),
                                     this._colors.CurveStrokesOpacity.First(i => i.Key == this._colors.Bells[index].CurveStrokeOpacity));
        }

        public IEqCurveColors CreateHighPassBrushes()
        {
            return new EqCurveColors("high pass",
                                     this._colors.HighPass,
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.HighPass.InputFocusOpacityFill),
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.HighPass.RestingOpacityFill),
                                     this._factory,
                                     this._colors.GrabHandlesOpacity.First(i => i.Key == this._colors.HighPass.GrabHandleOpacity),
                                     this._colors.CurveStrokesOpacity.First(i => i.Key == this._colors.HighPass.CurveStrokeOpacity));
        }

        public IEqCurveColors CreateFirHighShelfBrushes()
        {
            return new EqCurveColors("FIR high shelf",
                                     this._colors.HighShelf,
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.HighShelf.InputFocusOpacityFill),
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.HighShelf.RestingOpacityFill),
                                     this._factory,
                                     this._colors.GrabHandlesOpacity.First(i => i.Key == this._colors.HighShelf.GrabHandleOpacity),
                                     this._colors.CurveStrokesOpacity.First(i => i.Key == this._colors.HighShelf.CurveStrokeOpacity));
        }

        public IEqCurveColors CreateLowShelfsBrushes(int index)
        {
            // Same lookup pattern as the bell case, drawn from LowShelfs.
            return new EqCurveColors(string.Format("low shelfs #{0}", index),
                                     this._colors.LowShelfs[index],
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.LowShelfs[index].InputFocusOpacityFill),
                                     this._colors.OpacityConfigs.First(i => i.Key == this._colors.LowShelfs[index].RestingOpacityFill),
                                     this._factory,
                                     this._colors.GrabHandlesOpacity.First(i => i.Key == this._colors.LowShelfs[index].GrabHandleOpacity),
                                     this._colors.CurveStrokesOpacity.First(i => i.Key == this._colors.LowShelfs[index].CurveStrokeOpacity));
        }

        internal static SolidColorBrush CreateSigmaLineBrushCore()
        {
            // The ?. operator yields null when there is no Application, and the as cast yields
            // null when the resource is missing or not a SolidColorBrush.
            SolidColorBrush brush = Application.Current?.TryFindResource("SumCurveLineBrush")
                                        as SolidColorBrush;

            // Returns a new brush carrying only the resource's Color, so changes to the returned
            // brush do not reach the application resource.
            return brush != null ? new SolidColorBrush(brush.Color) : null;
        }
    }
}
