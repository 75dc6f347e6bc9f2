/*
 * Keeps one SumEqThumbnailCurve per output channel for an input channel's crossover thumbnail. A
 * private dictionary maps each channel to its curve, and the public Curves collection holds the
 * same curves for display. TryAdd builds a curve only for a channel not yet present. Remove drops
 * the pair and disposes both the channel and its curve. Dispose releases whatever is in Curves.
 */
using CountlyAnalytics;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.TuneDriveModules.Explorer.Module.Helpers;
using Daltetia.TuneDriveModules.Explorer.Module.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Daltetia.TuneDriveModules.Explorer.Module.Providers {

    [ExcludeFromCodeCoverage]
    [CountlyAnalyticsIgnore]
    internal sealed class InputChannelXoverThumbnailCurveViewModel : IDisposable {

        private bool _isDisposed;

        /// <summary>
        /// Maps each channel to its curve, which blocks duplicate curves for a channel and lets
        /// Remove find the exact curve to take out of Curves.
        /// </summary>
        private readonly Dictionary<OutputDspViewModelBase, SumEqThumbnailCurve> _items;

        internal InputChannelXoverThumbnailCurveViewModel(ThumbnailChartStyleInfo chartStyle) {
            Curves = new ObservableCollection<ThumbnailResponseCurveBase>();
            ChartStyle = chartStyle;
            _items = new Dictionary<OutputDspViewModelBase, SumEqThumbnailCurve>();
        }

        public ThumbnailChartStyleInfo ChartStyle { get; set; }

        public ObservableCollection<ThumbnailResponseCurveBase> Curves { get; set; }

        public void Dispose() {

            if (_isDisposed) return;

            Curves.ToList().ForEach(i => i.DisposeOf());
            _isDisposed = true;
        }

        internal void TryAdd(OutputDspViewModelBase channel, Func<SumEqThumbnailCurve> createCurve) {

            if (!_items.ContainsKey(channel)) {

                // The factory runs only for a new channel, so repeated TryAdd calls for the same
                // channel create no extra curves.
                var curve = createCurve();

                _items.Add(channel, curve);

                // The dictionary is updated at once on the calling thread, while the Curves change
                // goes through SafeGuiInvoker.TryInvoke.
                SafeGuiInvoker.TryInvoke(() => Curves.Add(curve), true);
            }
        }

        internal void Remove(OutputDspViewModelBase channel) {

            if (_items.ContainsKey(channel)) {

                var curve = _items[channel];

                _items.Remove(channel);

                SafeGuiInvoker.TryInvoke(() => Curves.Remove(curve), true);

                // The channel passed in is disposed here along with its curve, so callers must not
                // use it after Remove.
                channel.DisposeOf();
                curve.DisposeOf();
            }
        }
    }
}
