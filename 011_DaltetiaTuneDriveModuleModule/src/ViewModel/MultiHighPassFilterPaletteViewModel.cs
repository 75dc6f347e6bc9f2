/*
 * Links the filter palette to a high-pass curve: choosing a palette entry sets the curve's Filter
 * to the supported filter whose DeviceValue equals the entry's ShapeId.
 */
using Daltetia.Data;
using Daltetia.Tune.Charting.Curves;

using System.Linq;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class MultiHighPassFilterPaletteViewModel
        : MultiFilterPaletteViewModelBase
    {
        private InputHighPassCurveViewModel _curve;

        public MultiHighPassFilterPaletteViewModel(
            InputHighPassCurveViewModel curve,
            MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape> shapeSubjects)
        {
            _curve = curve;
        }

        protected override void FilterSelected(SupportedFilterViewModel filter)
        {
            // If no supported filter matches the shape id, the curve's Filter becomes null.
            var model = _curve.SupportedFilters.FirstOrDefault(i => i.DeviceValue == filter.ShapeId);
            _curve.Filter = model;
        }
    }
}
