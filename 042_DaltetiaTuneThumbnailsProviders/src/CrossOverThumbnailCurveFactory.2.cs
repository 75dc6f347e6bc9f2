/*
 * Builds the thumbnail crossover curve for one output channel. It reads the high-pass and low-pass
 * parameter entities from the channel's EQ parameter groups and gives each set to its own shelf
 * response calculator. Both calculators share one cloned frequency range and one coefficient
 * calculator. Their two responses are summed and handed, with a frozen stroke brush, to the curve
 * builder. The curve, both calculators, the channel and the chart style come back together as one
 * result.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;

using Prism.Events;

namespace Daltetia.Tune.Thumbnails.Providers {
    /// <summary>
    /// With the Shared policy, MEF gives every importer the same instance, so Create keeps all
    /// per-call objects in locals and never in fields.
    /// </summary>
    [Export(typeof(IOutputXOverThumbnailCurveFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CrossOverThumbnailCurveFactory : IOutputXOverThumbnailCurveFactory {

        #region Fields
        /// <summary>
        /// These dependencies are set once by the importing constructor and only read afterwards.
        /// </summary>
        private readonly ResponseCurveBuilder _curveBuilder;
        private readonly IOutputEqCurvesBrushFactory _brushFactory;
        private readonly IThumbnailCurvesGraphingConfiguration _graphingConfig;
        private readonly IEventAggregator _eventAggregator;
        #endregion
        
        #region Ctor
        [ImportingConstructor]
        public CrossOverThumbnailCurveFactory(IThumbnailCurvesGraphingConfiguration thumbGraphingConfig,
                                              IEventAggregator eventAggregator,
                                              IOutputEqCurvesBrushFactory brushFactory,
                                              ResponseCurveBuilder curveBuilder) {
            _graphingConfig = thumbGraphingConfig;
            _eventAggregator = eventAggregator;
            _curveBuilder = curveBuilder;
            _brushFactory = brushFactory;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Single() throws if the channel holds no XOverHighPassEqParameters group or more than
        /// one, and the same goes for the low-pass group below. The cast throws if the group does
        /// not derive from EntityGroupBase.
        /// </summary>
        public IOutputXoverThumbnailCurveResult Create(IOutputDspModel channel) {
            // retrieve xover frequency params from the channel
            var provider = new EntityPickerProvider(((EntityGroupBase)channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().Single()).Values);

            var hpfFreq = provider.FetchOne<HpfFrequency>();
            var hpfHideFreq = provider.FetchOne<HpfHideFrequency>();
            var hpfShape = provider.FetchOne<HpfShape>();
            var hpfHideShape = provider.FetchOne<HpfHideShape>();

            // The provider variable is reused for the low-pass group, so the high-pass entities
            // must be fetched before this reassignment.
            provider = new EntityPickerProvider(((EntityGroupBase)channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().Single()).Values);

            var lpfFreq = provider.FetchOne<LpfFrequency>();
            var lpfHideFreq = provider.FetchOne<LpfHideFrequency>();
            var lpfShape = provider.FetchOne<LpfShape>();
            var lpfHideShape = provider.FetchOne<LpfHideShape>();

            // The clone is shared by both response collections and both calculators. Because the
            // cast goes through object, a Clone result of another type fails only at run time with
            // InvalidCastException.
            var range = (ResponseFreqRangeCollection)(object)_graphingConfig.XoverResponseRange.Clone();
            // The brush factory is given ChannelNo minus one, so channel 3 asks for brushes at 2.
            var eqColors = _brushFactory.CreateXOverBrushes(channel.ChannelNo - 1);

            // One coefficient calculator, built on a new conformal map factory, serves both the
            // high-pass and the low-pass calculators.
            var biquadConstantK = new BiquadConformalMapFactory();
            var chartKernel = new XoverCoefficientsCalculator(biquadConstantK);

            // Collection names carry the channel number, so channel 2 yields
            // "chan.thumb.xover.hpf#2" and "chan.thumb.xover.lpf#2".
            var highPassResponse = new FrequencyResponseCollection(string.Format("chan.thumb.xover.hpf#{0}", channel.ChannelNo), range);
            var lowPassResponse = new FrequencyResponseCollection(string.Format("chan.thumb.xover.lpf#{0}", channel.ChannelNo), range);

            var highPassCalc = new XOverHighShelfResponseCalculator(hpfFreq,
                                                                    hpfHideFreq,
                                                                    hpfShape,
                                                                    hpfHideShape,
                                                                    20.2,
                                                                    highPassResponse,
                                                                    range,
                                                                    chartKernel);

            // The low-pass calculator gets the frequency of the range's last point. Last() throws
            // if the cloned range is empty.
            var lowPassCalc = new XOverLowShelfResponseCalculator(lpfFreq,
                                                                  lpfHideFreq,
                                                                  lpfShape,
                                                                  lpfHideShape,
                                                                  range.Last().Frequency,
                                                                  lowPassResponse,
                                                                  range,
                                                                  chartKernel);

            // Unlike the per-channel response names, the summed collection has the same name for
            // every channel. It subscribes to both calculators' responses through the event
            // aggregator.
            var summed = new SummedFrequencyResponseCollection("xover.eq.sum.response", _eventAggregator);
            summed.Subscribe(new List<FrequencyResponseCollection>() {
                highPassCalc.FrequencyResponse,
                lowPassCalc.FrequencyResponse,
            });

            var curveColor = eqColors.InputFocusStroke;
            // WPF Freezable objects can only be frozen on the thread that owns them, which is why
            // this runs on the application dispatcher. Invoke is synchronous, so the brush is
            // frozen before the curve builder uses it.
            System.Windows.Application.Current.Dispatcher.Invoke(() => curveColor.Freeze());

            // use the knobs/response calcs to draw the thumb curve
            var geometry = _curveBuilder.CreateThumbnailSumCurve("Tune/Output/Xover/Sum.curve",
                                                                 "XOver",
                                                                 curveColor,
                                                                 summed,
                                                                 -40d,
                                                                 15d);

            // Returning the calculators together with the curve keeps them reachable for as long
            // as the caller holds the result.
            return new Result {
                Curve = geometry,
                LowPassCalculator = lowPassCalc,
                HighPassCalculator = highPassCalc,
                Channel = channel,
                ChartStyle = _graphingConfig.XoverChartStyle,
            };
        }
        #endregion

        #region Nested type: Result
        /// <summary>
        /// Properties have internal setters, so only code in this assembly fills them, while
        /// consumers read them through the interface.
        /// </summary>
        private sealed class Result : IOutputXoverThumbnailCurveResult {

            #region Public properties
            public SumEqThumbnailCurve Curve {
                get; internal set;
            }
            public IThumbnailFrequencyResponseCalculator HighPassCalculator {
                get; internal set;
            }
            public IThumbnailFrequencyResponseCalculator LowPassCalculator {
                get; internal set;
            }
            public IOutputDspModel Channel {
                get; internal set;
            }
            public ThumbnailChartStyleInfo ChartStyle {
                get; internal set;
            }
            #endregion
        }
        #endregion
    }
}
