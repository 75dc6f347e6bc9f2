/*
 * Keeps one summed crossover curve per output channel for an input channel's thumbnail. The
 * dictionary is the lookup, and Curves is the bound collection. Both are updated together by
 * TryAdd and Remove, and collection changes go through SafeGuiInvoker.TryInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers;

internal sealed class InputChannelXoverThumbnailCurveViewModel : IDisposable
{
    private bool _isDisposed;
    private readonly Dictionary<OutputDspViewModelBase, SumEqThumbnailCurve> _items;

    internal InputChannelXoverThumbnailCurveViewModel(ThumbnailChartStyleInfo chartStyle)
    {
        Curves = new ObservableCollection<ThumbnailResponseCurveBase>();
        ChartStyle = chartStyle;
        _items = new Dictionary<OutputDspViewModelBase, SumEqThumbnailCurve>();
    }

    public ThumbnailChartStyleInfo ChartStyle { get; set; }

    public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

    public void Dispose()
    {
        if (_isDisposed) return;
        Curves.ToList().ForEach(i => i.DisposeOf());
        _isDisposed = true;
    }

    /// <summary>
    /// createCurve is called only for a channel that is not yet present, so repeat calls do not
    /// build and discard curves.
    /// </summary>
    internal void TryAdd(OutputDspViewModelBase channel, Func<SumEqThumbnailCurve> createCurve)
    {
        if (!_items.ContainsKey(channel))
        {
            var curve = createCurve();
            _items.Add(channel, curve);
            SafeGuiInvoker.TryInvoke(() => Curves.Add(curve));
        }
    }

    /// <summary>
    /// An unknown channel is ignored. For a known channel, both the channel view model and its
    /// curve are disposed after they are removed.
    /// </summary>
    internal void Remove(OutputDspViewModelBase channel)
    {
        if (_items.ContainsKey(channel))
        {
            var curve = _items[channel];
            _items.Remove(channel);
            SafeGuiInvoker.TryInvoke(() => Curves.Remove(curve));
            channel.DisposeOf();
            curve.DisposeOf();
        }
    }
}
