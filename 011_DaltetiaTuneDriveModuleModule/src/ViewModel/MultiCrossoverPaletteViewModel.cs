/*
 * Two palette view models, one for the crossover high-pass curve and one for the low-pass curve,
 * turn a filter picked from the palette into a change on their curve. Each keeps the curve given
 * to its constructor, and its FilterSelected override looks up that curve's matching supported
 * filter by shape id.
 */
namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    using Daltetia.Data;
    using Daltetia.Tune.Charting.Curves;
    using System.Linq;

    internal sealed class MultiXoverHighPassFilterPaletteViewModel : MultiFilterPaletteViewModelBase
    {
        private XOverHighPassFilterCurveViewModel _curve;

        public MultiXoverHighPassFilterPaletteViewModel(XOverHighPassFilterCurveViewModel curve, MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape> shapeSubjects)
        {
            this._curve = curve;
        }

        protected override void FilterSelected(SupportedFilterViewModel filter)
        {
            // The palette entry's ShapeId is matched against each supported filter's DeviceValue,
            // and the first match is taken. If none matches, FirstOrDefault yields null and the
            // curve's Filter is set to null.
            this._curve.Filter = this._curve.SupportedFilters.FirstOrDefault(i => i.DeviceValue == filter.ShapeId);
        }
    }

    internal sealed class MultiXoverLowPassFilterPaletteViewModel : MultiFilterPaletteViewModelBase
    {
        private XOverLowPassFilterCurveViewModel _curve;

        public MultiXoverLowPassFilterPaletteViewModel(XOverLowPassFilterCurveViewModel curve, MultipleEntityValueHidePairObserverViewModel<LpfShape, LpfHideShape> shapeSubjects)
        {
            this._curve = curve;
        }

        protected override void FilterSelected(SupportedFilterViewModel filter)
        {
            // Same lookup as the high-pass palette, run against the low-pass curve's supported
            // filters.
            this._curve.Filter = this._curve.SupportedFilters.FirstOrDefault(i => i.DeviceValue == filter.ShapeId);
        }
    }
}
