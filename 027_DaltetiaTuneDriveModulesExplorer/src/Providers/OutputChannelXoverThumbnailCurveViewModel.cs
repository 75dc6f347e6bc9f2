/*
 * Binds one output channel's crossover thumbnail. It holds the channel, a curve collection
 * supplied by the caller, and the high-pass and low-pass calculators that the caller passes in.
 * Dispose runs once. It disposes every curve in the collection without removing any, then the
 * low-pass calculator, then the high-pass one. The channel itself is not disposed here.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
using Daltetia.Tune.Thumbnails;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

internal sealed class OutputChannelXoverThumbnailCurveViewModel : IDisposable
{
    private bool _isDisposed;
    private readonly Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator _hp;
    private readonly Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator _lp;

    internal OutputChannelXoverThumbnailCurveViewModel(OutputDspViewModelBase channel, ObservableCollection<ThumbnailResponseCurveBase> curves, ThumbnailChartStyleInfo chartStyle, Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator hp, Daltetia.Tune.Thumbnails.IThumbnailFrequencyResponseCalculator lp)
    {
        Channel = channel;
        Curves = curves;
        ChartStyle = chartStyle;
        _hp = hp;
        _lp = lp;
    }

    public ThumbnailChartStyleInfo ChartStyle { get; set; }

    public OutputDspViewModelBase Channel { get; }

    public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

    public void Dispose()
    {
        if (_isDisposed) return;
        Curves.ToList().ForEach(i => i.DisposeOf());
        _lp.DisposeOf();
        _hp.DisposeOf();
        _isDisposed = true;
    }
}
