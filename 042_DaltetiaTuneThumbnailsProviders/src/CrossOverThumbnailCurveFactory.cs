/*
 * Builds the thumbnail curve for one channel's crossover by reading the high-pass and low-pass
 * parameter entities from the channel, wiring each pair into its own response calculator with its
 * own hide evaluator, and summing the two responses into a single curve. The class is a shared
 * part holding only injected services, so every channel's state lives in the objects that Create
 * builds and returns. The caller gets both calculators, the channel and the chart style along with
 * the curve.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Tune.Thumbnails.Providers
{
  [Export(typeof(IOutputXOverThumbnailCurveFactory))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class CrossOverThumbnailCurveFactory : IOutputXOverThumbnailCurveFactory
  {
    private readonly ResponseCurveBuilder _curveBuilder;
    private readonly Charting.IOutputEqCurvesBrushFactory _brushFactory;
    private readonly IThumbnailCurvesGraphingConfiguration _graphingConfig;
    private readonly Prism.Events.IEventAggregator _eventAggregator;
    /// <summary>
    /// A factory rather than one instance, because each filter needs its own evaluator with its own
    /// FetchState and OEM id.
    /// </summary>
    private readonly ExportFactory<HideLevelEvaluatorProvider> _hideEvaluatorFactory;

    [ImportingConstructor]
    public CrossOverThumbnailCurveFactory(IThumbnailCurvesGraphingConfiguration thumbGraphingConfig,
                                          Prism.Events.IEventAggregator eventAggregator,
                                          Charting.IOutputEqCurvesBrushFactory brushFactory,
                                          ResponseCurveBuilder curveBuilder,
                                          ExportFactory<HideLevelEvaluatorProvider> hideEvaluatorFactory)
    {
      _hideEvaluatorFactory = hideEvaluatorFactory;
      _graphingConfig = thumbGraphingConfig;
      _eventAggregator = eventAggregator;
      _curveBuilder = curveBuilder;
      _brushFactory = brushFactory;
    }

    public IOutputXoverThumbnailCurveResult Create(IOutputDspModel channel)
    {
      // Single() throws unless the channel carries exactly one high-pass parameter set; the
      // low-pass lookup below has the same rule.
      var xoverHpfPicker = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().Single().Values);
      var hpfFreq = xoverHpfPicker.FetchOne<HpfFrequency>();
      var hpfHideFreq = xoverHpfPicker.FetchOne<HpfHideFrequency>();
      var hpfShape = xoverHpfPicker.FetchOne<HpfShape>();
      var hpfHideShape = xoverHpfPicker.FetchOne<HpfHideShape>();

      var xoverLpfPicker = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().Single().Values);
      var lpfFreq = xoverLpfPicker.FetchOne<LpfFrequency>();
      var lpfHideFreq = xoverLpfPicker.FetchOne<LpfHideFrequency>();
      var lpfShape = xoverLpfPicker.FetchOne<LpfShape>();
      var lpfHideShape = xoverLpfPicker.FetchOne<LpfHideShape>();

      // Both responses share this one cloned range instead of the configuration's own instance.
      var responseFreqRange = (ResponseFreqRangeCollection)_graphingConfig.XoverResponseRange.Clone();

      // The brush factory is given ChannelNo minus one, so channel 3 asks for brush index 2.
      var eqCurveColors = _brushFactory.CreateXOverBrushes((channel.ChannelNo - 1));

      // One coefficients calculator is shared by the high-pass and low-pass calculators.
      var coeffsCalculator = new XoverCoefficientsCalculator(new BiquadConformalMapFactory());

      // Names carry the channel number, so channel 2 gives "chan.thumb.xover.hpf#2" and
      // "chan.thumb.xover.lpf#2".
      var hpfName = $"chan.thumb.xover.hpf#{channel.ChannelNo}";
      var hpfResponse = new FrequencyResponseCollection(hpfName, responseFreqRange);
      var lpfName = $"chan.thumb.xover.lpf#{channel.ChannelNo}";
      var lpfResponse = new FrequencyResponseCollection(lpfName, responseFreqRange);

      var hpfHideEvalLtc = _hideEvaluatorFactory.CreateExport();
      hpfHideEvalLtc.Value.DeviceOemId = ((Daltetia.IO.IDevice)channel.Device).DeviceInfo.OemBrandId;
      // The lambda reads the entities' Value each time it runs, so the evaluator always sees the
      // current hide settings, not those at creation.
      hpfHideEvalLtc.Value.FetchState = () => new int[] { hpfHideFreq.Value, hpfHideShape.Value };
      // The high-pass calculator takes a fixed minimum off frequency, while the low-pass one takes
      // the last frequency of the range; Last() throws if the range is empty.
      var highPassFroCalc = new XOverHighShelfResponseCalculator(hpfFreq, hpfHideFreq, hpfShape, hpfHideShape, XoverCoefficientsCalculator.HighPassMinimumOffFrequency, hpfResponse, responseFreqRange, coeffsCalculator, hpfHideEvalLtc);
      var lpfHideEvalLtc = _hideEvaluatorFactory.CreateExport();
      // Reuses the OEM id read for the high-pass evaluator instead of casting the device a second
      // time.
      lpfHideEvalLtc.Value.DeviceOemId = hpfHideEvalLtc.Value.DeviceOemId;
      lpfHideEvalLtc.Value.FetchState = () => new int[] { lpfHideFreq.Value, lpfHideShape.Value };
      var lowPassFroCalc = new XOverLowShelfResponseCalculator(lpfFreq, lpfHideFreq, lpfShape, lpfHideShape, responseFreqRange.Last().Frequency, lpfResponse, responseFreqRange, coeffsCalculator, lpfHideEvalLtc);

      var summedFrq = new SummedFrequencyResponseCollection("xover.eq.sum.response", _eventAggregator);

      summedFrq.Subscribe(new System.Collections.Generic.List<FrequencyResponseCollection>
      {
        highPassFroCalc.FrequencyResponse,
        lowPassFroCalc.FrequencyResponse,
      });
      var curveColor = eqCurveColors.InputFocusStroke;
      // Freezing the WPF brush lets threads other than its owner use it; Invoke blocks until the
      // freeze has run on the application dispatcher, so the brush is frozen before the curve
      // builder receives it.
      System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => curveColor.Freeze()));

      var result = _curveBuilder.CreateThumbnailSumCurve("Tune/Output/Xover/Sum.curve", "XOver", curveColor, summedFrq, -40, 15);

      // The calculators travel with the curve so whoever holds the result keeps the response
      // sources reachable.
      var output = new Result
      {
        Curve = result,
        LowPassCalculator = lowPassFroCalc,
        HighPassCalculator = highPassFroCalc,
        Channel = channel,
        ChartStyle = _graphingConfig.XoverChartStyle
      };

      return output;
    }

    /// <summary>
    /// Internal setters mean only this assembly fills the result; consumers see it through the
    /// interface.
    /// </summary>
    private class Result : IOutputXoverThumbnailCurveResult
    {
      public SumEqThumbnailCurve Curve { get; internal set; }
      public IThumbnailFrequencyResponseCalculator HighPassCalculator
      {
        get;
        internal set;
      }
      public IThumbnailFrequencyResponseCalculator LowPassCalculator
      {
        get;
        internal set;
      }

      public IOutputDspModel Channel { get; internal set; }

      public ThumbnailChartStyleInfo ChartStyle { get; internal set; }
    }
  }
}
