/*
 * Holds a curve collection and chart style, both passed in by the caller, for an output channel's
 * EQ thumbnail chart. Dispose calls DisposeOf on each curve once, and later calls return at the
 * guard.
 */
using CountlyAnalytics;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    [CountlyAnalyticsIgnore]
    internal sealed class OutputChannelEqThumbnailCurveViewModel : IDisposable {

        private bool _isDisposed;

        internal OutputChannelEqThumbnailCurveViewModel(ObservableCollection<ThumbnailResponseCurveBase> curves, ThumbnailChartStyleInfo chartStyle) {
            Curves = curves;
            ChartStyle = chartStyle;
        }

        public ThumbnailChartStyleInfo ChartStyle { get; set; }

        public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

        public void Dispose() {

            if (_isDisposed) return;

            // ToList snapshots the curves before ForEach runs; the collection is not cleared, so
            // its items stay in it after disposal.
            Curves.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }
    }
}
