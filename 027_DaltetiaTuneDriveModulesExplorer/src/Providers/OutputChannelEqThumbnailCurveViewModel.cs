using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

/// <summary>
/// EQ thumbnail for one output channel. It uses the caller's curve collection as given, and owns
/// the calculators that feed its curve.
/// </summary>
internal sealed class OutputChannelEqThumbnailCurveViewModel : IDisposable
{
    private bool _isDisposed;
    private readonly IReadOnlyList<Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator> _calculators;

    internal OutputChannelEqThumbnailCurveViewModel(ObservableCollection<ThumbnailResponseCurveBase> curves, ThumbnailChartStyleInfo chartStyle, IReadOnlyList<Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator> calculators)
    {
        Curves = curves;
        ChartStyle = chartStyle;
        _calculators = calculators;
    }

    public ThumbnailChartStyleInfo ChartStyle { get; set; }

    public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

    /// <summary>
    /// Every curve in that collection is disposed, but none is removed from it. The calculators are
    /// disposed with them.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        Curves.ToList().ForEach(i => i.DisposeOf());
        _calculators.ToList().ForEach(i => i.DisposeOf());
        _isDisposed = true;
    }
}
