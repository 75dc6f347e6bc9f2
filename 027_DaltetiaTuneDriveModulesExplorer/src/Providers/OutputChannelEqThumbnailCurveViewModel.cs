using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

/// <summary>
/// EQ thumbnail for one output channel. It uses the caller's curve collection as given.
/// </summary>
internal sealed class OutputChannelEqThumbnailCurveViewModel : IDisposable
{
    private bool _isDisposed;

    internal OutputChannelEqThumbnailCurveViewModel(ObservableCollection<ThumbnailResponseCurveBase> curves, ThumbnailChartStyleInfo chartStyle)
    {
        Curves = curves;
        ChartStyle = chartStyle;
    }

    public ThumbnailChartStyleInfo ChartStyle { get; set; }

    public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

    /// <summary>
    /// Every curve in that collection is disposed, but none is removed from it.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        Curves.ToList().ForEach(i => i.DisposeOf());
        _isDisposed = true;
    }
}
