/*
 * Wraps one crossover thumbnail result as a bindable single-curve collection with its chart style,
 * and on Dispose releases that curve along with the result's high-pass and low-pass calculators.
 */
using System;
using Daltetia.Host.Infrastructure;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Tune.Thumbnails;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class OutputChannelXoverThumbnailCurveViewModel : IDisposable
    {
        internal OutputChannelXoverThumbnailCurveViewModel(IOutputXoverThumbnailCurveResult thumbnail)
        {
            // The whole result is kept because Dispose needs its two calculators, which this class
            // does not expose otherwise.
            _thumb = thumbnail;
            Curves = new ObservableCollection<ThumbnailResponseCurveBase>
            {
                thumbnail.Curve
            };

            ChartStyle = thumbnail.ChartStyle;
        }
        
        public ThumbnailChartStyleInfo ChartStyle
        {
            get;
            set;
        }
        
        public OutputDspChannelViewModelBase Channel { get; }

        public ObservableCollection<ThumbnailResponseCurveBase> Curves
        {
            get;
            set;
        }

        bool _isDisposed;
        private IOutputXoverThumbnailCurveResult _thumb;

        public void Dispose()
        {
            // The flag makes Dispose run its releases only once.
            if (_isDisposed) return;
            Curves.ToList().ForEach(i => i.DisposeOf());

            // Both calculators are released after the curves, high-pass first.
            _thumb.HighPassCalculator.DisposeOf();
            _thumb.LowPassCalculator.DisposeOf();
            _isDisposed = true;
        }
    }
}
