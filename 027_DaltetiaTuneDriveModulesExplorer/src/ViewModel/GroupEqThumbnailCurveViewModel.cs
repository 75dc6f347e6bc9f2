/*
 * Holds a group's EQ thumbnail curves and chart style for binding, and disposes every curve in the
 * collection when it is itself disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public sealed class GroupEqThumbnailCurveViewModel : IDisposable
    {
        bool _isDisposed;
        internal GroupEqThumbnailCurveViewModel(ObservableCollection<ThumbnailResponseCurveBase> curves,
            ThumbnailChartStyleInfo chartStyle)
        {
            Curves = curves;
            ChartStyle = chartStyle;
        }

        public ThumbnailChartStyleInfo ChartStyle { get; set; }
        public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

        public void Dispose()
        {
            if (_isDisposed) return;
            // ToList iterates over a copy of the collection, and the flag check above makes a
            // second Dispose call return without disposing the curves again.
            Curves.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }
    }
}
