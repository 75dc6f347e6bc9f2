/*
 * Wraps one equaliser thumbnail result from the factory as a bindable single-curve collection plus
 * its chart style; on Dispose it releases the curve and every frequency response calculator the
 * result supplied.
 */
using System;
using System.Collections.Generic;
using Daltetia.Host.Infrastructure;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Tune.Thumbnails;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Holds the single curve produced for one output channel's equaliser thumbnail, and owns the
    /// calculators that feed it.
    /// </summary>
    public sealed class OutputChannelEqThumbnailCurveViewModel : IDisposable
    {
        internal OutputChannelEqThumbnailCurveViewModel(IOutputEqThumbnailCurveResult thumbnail)
        {
            Curves = new ObservableCollection<ThumbnailResponseCurveBase>
            {
                thumbnail.Curve
            };
            // The calculator list is kept only so Dispose can release it; the view model itself
            // never reads from it.
            _calculators = thumbnail.Calculators;

            ChartStyle = thumbnail.ChartStyle;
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
        private readonly IReadOnlyList<IThumbnailFrequencyResponseCalculator> _calculators;

        public void Dispose()
        {
            // A second Dispose call returns early, so curves and calculators are disposed once.
            if (_isDisposed) return;
            Curves.ToList().ForEach(i => i.DisposeOf());
            // Calculators are released after the curves.
            _calculators.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }
    }
}
