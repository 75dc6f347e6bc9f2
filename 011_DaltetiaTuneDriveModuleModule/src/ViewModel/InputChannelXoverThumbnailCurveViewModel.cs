/*
 * Builds one crossover thumbnail per output of a drive module through the factory, keeping each
 * factory result in _items and its curve in the bindable Curves collection. The module's
 * RouteAdded and RouteRemoved events keep both lists in step afterwards, matching entries by their
 * output channel. Dispose releases every curve and both calculators of each result and detaches
 * the handlers.
 */
using System;
using System.Collections.Generic;
using Daltetia.Host.Infrastructure;
using System.Collections.ObjectModel;
using System.Linq;
using Daltetia.Data;
using Daltetia.Tune.Thumbnails;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Prism.Mvvm;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    internal sealed class InputChannelXoverThumbnailCurveViewModel : BindableBase, IDisposable
    {
        internal InputChannelXoverThumbnailCurveViewModel(DriveModule module,IOutputXOverThumbnailCurveFactory xoverThumbnailFactory)
        {
            _xoverThumbnailFactory = xoverThumbnailFactory;
             _module = module;

            Curves = new ObservableCollection<ThumbnailResponseCurveBase>();
            _items = new List<IOutputXoverThumbnailCurveResult>();

            foreach (var i in module.Outputs)
            {
                var thumbnail = _xoverThumbnailFactory.Create(i);
                _items.Add(thumbnail);
                // The bound collection is changed through SafeGuiInvoker.TryInvoke, while _items
                // is updated directly on the calling thread.
                SafeGuiInvoker.TryInvoke(() => Curves.Add(thumbnail.Curve));
            }

            // The style comes from the first result, so the module needs at least one output; with
            // none, _items[0] throws.
            ChartStyle = _items[0].ChartStyle;

            module.RouteAdded += Module_RouteAdded;
            module.RouteRemoved += Module_RouteRemoved;
        }
        
        #region Event Handling

        void Module_RouteRemoved(object sender, OuputDspRemovedEventArgs e)
        {
            // An output with no matching result is ignored; a match loses its curve from the
            // chart, then the curve and both calculators are disposed before the entry is dropped.
            var match = _items.FirstOrDefault(i => i.Channel == e.OutputDsp);

            if (match != null)
            {
                SafeGuiInvoker.TryInvoke(() => Curves.Remove(match.Curve));
                match.Curve.DisposeOf();
                match.LowPassCalculator.DisposeOf();
                match.HighPassCalculator.DisposeOf();
                _items.Remove(match);
            }
        }

        void Module_RouteAdded(object sender, OuputDspAddedEventArgs e)
        {
            // The lookup keeps a repeated add for the same output from creating a second curve.
            var match = _items.FirstOrDefault(i => i.Channel == e.OutputDsp);

            if (match == null)
            {
                var thumbnail = _xoverThumbnailFactory.Create(e.OutputDsp);
                _items.Add(thumbnail);
                SafeGuiInvoker.TryInvoke(() => Curves.Add(thumbnail.Curve));
                RaisePropertyChanged("Curves");
            }
        }

        #endregion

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
        private readonly List<IOutputXoverThumbnailCurveResult> _items;

        private IOutputXOverThumbnailCurveFactory _xoverThumbnailFactory;

        private DriveModule _module;

        public void Dispose()
        {
            if (_isDisposed) return;
            Curves.ToList().ForEach(i => i.DisposeOf());
            _items.ForEach(i =>
            {
                i.Curve.DisposeOf();
                i.LowPassCalculator.DisposeOf();
                i.HighPassCalculator.DisposeOf();
            });

            // Detaching stops later route changes from reaching a disposed view model.
            _module.RouteAdded -= Module_RouteAdded;
            _module.RouteRemoved -= Module_RouteRemoved;

            _isDisposed = true;
        }
    }
}
