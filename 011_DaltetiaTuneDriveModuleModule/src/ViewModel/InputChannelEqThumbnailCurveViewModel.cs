/*
 * Exposes a caller-supplied collection of thumbnail response curves together with a chart style
 * for binding, and takes over their disposal: Dispose calls DisposeOf on every curve in the
 * collection once.
 */
using System;
using Daltetia.Host.Infrastructure;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Tune.Thumbnails;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class InputChannelEqThumbnailCurveViewModel : IDisposable
    {
        internal InputChannelEqThumbnailCurveViewModel(
            ObservableCollection<ThumbnailResponseCurveBase> curves,
            ThumbnailChartStyleInfo chartStyle)
        {
            Curves = curves;
            ChartStyle = chartStyle;
        }
        
        public ThumbnailChartStyleInfo ChartStyle
        {
            get;
            set;
        }

        public ObservableCollection<ThumbnailResponseCurveBase> Curves
        {
            get;
            set;
        }        

        bool _isDisposed;

        public void Dispose()
        {
            // Later Dispose calls return here, so curves are released only once.
            if (_isDisposed) return;
            // ToList iterates a snapshot rather than the live collection.
            Curves.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }
    }
}
