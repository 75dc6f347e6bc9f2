/*
 * Pairs a thumbnail chart style with a collection of response curves for a group's EQ thumbnail,
 * and disposes each curve on the first Dispose call only.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel
{
    public sealed class GroupEqThumbnailCurveViewModel : IDisposable
    {
        private bool _isDisposed = false;
        internal GroupEqThumbnailCurveViewModel(ObservableCollection<ThumbnailResponseCurveBase> curves, ThumbnailChartStyleInfo chartStyle)
        {
            Curves = curves;
            ChartStyle = chartStyle;
        }

        public ThumbnailChartStyleInfo ChartStyle { get; set; }
        public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            // Iterates a copy of the collection; the disposed curves are not removed from it.
            Curves.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }
    }
}
