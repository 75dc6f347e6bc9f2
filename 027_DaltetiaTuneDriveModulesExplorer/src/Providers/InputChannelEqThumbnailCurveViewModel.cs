/*
 * Wraps one input channel's EQ thumbnail result for binding. It starts with the result's single
 * curve and gives that same collection to a group overlay, together with the group contribution
 * and group curve. Dispose works once: it disposes the overlay first, then every curve in the
 * collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Thumbnails;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

internal sealed class InputChannelEqThumbnailCurveViewModel : IDisposable
{
    private readonly GroupEqThumbnailCurveOverlay _groupOverlay;
    private bool _isDisposed;

    internal InputChannelEqThumbnailCurveViewModel(IInputEqThumbnailCurveResult thumbnail)
    {
        Curves = new ObservableCollection<ThumbnailResponseCurveBase>(new[] { thumbnail.Curve });
        ChartStyle = thumbnail.ChartStyle;
        _groupOverlay = new GroupEqThumbnailCurveOverlay(Curves, thumbnail.GroupContribution, thumbnail.GroupCurve);
    }

    public ThumbnailChartStyleInfo ChartStyle { get; set; }

    public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

    public void Dispose()
    {
        if (_isDisposed) return;
        _groupOverlay.DisposeOf();
        // The loop runs over a copied list, so it does not enumerate the observable collection
        // itself.
        Curves.ToList().ForEach(i => i.DisposeOf());
        _isDisposed = true;
    }
}
